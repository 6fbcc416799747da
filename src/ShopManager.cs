/*
 * Switches among the coin, gem and fuel shop canvases. Each click handler activates its own canvas
 * and deactivates the other two, so exactly one shows after any handler runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
   


    [SerializeField] private GameObject coinShopCanvas;
    [SerializeField] private GameObject gemShopCanvas;
    [SerializeField] private GameObject fuelShopCanvas;
    [SerializeField] private Button coinButton;
    public void OnCoinButtonClicked()
    {
        coinShopCanvas.SetActive(true);
        gemShopCanvas.SetActive(false);
        fuelShopCanvas.SetActive(false);
    }

    public void OnGemButtonClicked()
    {
        coinShopCanvas.SetActive(false);
        gemShopCanvas.SetActive(true);
        fuelShopCanvas.SetActive(false);
    }

    public void OnFuelButtonClicked()
    {
        coinShopCanvas.SetActive(false);
        gemShopCanvas.SetActive(false);
        fuelShopCanvas.SetActive(true);
    }
}
