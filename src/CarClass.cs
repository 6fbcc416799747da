using System;

/// <summary>
/// The class a car races in.
/// </summary>
[Serializable]
public class CarClass
{
}
