/*
 * Checks that each of ShopManager's three button handlers leaves only its own canvas active, with
 * the handlers attached to UI buttons and fired through onClick as a click would fire them.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : EngineTest
{
    [Fact]
    public void EachButtonShowsItsCanvasAlone()
    {
        GameObject coin = new GameObject("Coin Shop"), gem = new GameObject("Gem Shop"), fuel = new GameObject("Fuel Shop");
        var shop = new GameObject("Shop").AddComponent<ShopManager>().Set("coinShopCanvas", coin).Set("gemShopCanvas", gem).Set("fuelShopCanvas", fuel);
        Button coinButton = Widget<Button>(), gemButton = Widget<Button>(), fuelButton = Widget<Button>();
        coinButton.onClick.AddListener(shop.OnCoinButtonClicked);
        gemButton.onClick.AddListener(shop.OnGemButtonClicked);
        fuelButton.onClick.AddListener(shop.OnFuelButtonClicked);

        // Every click is checked against all three canvases, so a handler that left the previous
        // canvas active would fail.
        coinButton.onClick.Invoke();
        Assert.Equal(new[] { true, false, false }, new[] { coin.activeSelf, gem.activeSelf, fuel.activeSelf });
        gemButton.onClick.Invoke();
        Assert.Equal(new[] { false, true, false }, new[] { coin.activeSelf, gem.activeSelf, fuel.activeSelf });
        fuelButton.onClick.Invoke();
        Assert.Equal(new[] { false, false, true }, new[] { coin.activeSelf, gem.activeSelf, fuel.activeSelf });
    }
}
