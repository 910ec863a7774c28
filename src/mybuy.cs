using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The purchase layer on "root". Once the table is loaded it sets up the store with af["costname"]
/// plus each id of af["costlist"], hands each localized price to settfnum, a bought product's
/// receipt to tocheck and a failed purchase to failbuy.
/// </summary>
public class mybuy : MonoBehaviour, IStoreListener
{
    private IStoreController controller;
    private bool oninit;

    void Update ()
    {
        if (oninit || gamestart.af ["costlist"] == string.Empty) {
            return;
        }
        oninit = true;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
        foreach (string id in gamestart.af ["costlist"].Split (',')) {
            builder.AddProduct (gamestart.af ["costname"] + id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize (this, builder);
    }

    public void BuyConsumable (string productId)
    {
        if (controller == null) {
            GetComponent<gamestart> ().failbuy ();
            return;
        }
        controller.InitiatePurchase (productId);
    }

    public void OnInitialized (IStoreController c, IExtensionProvider e)
    {
        controller = c;
        foreach (Product p in c.products.all) {
            GetComponent<gamestart> ().settfnum (p.definition.id + "c", p.metadata.localizedPriceString);
        }
    }

    public void OnInitializeFailed (InitializationFailureReason error)
    {
        Debug.Log ("store " + error);
    }

    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e)
    {
        GetComponent<gamestart> ().tocheck (e.purchasedProduct.receipt);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed (Product product, PurchaseFailureReason reason)
    {
        GetComponent<gamestart> ().failbuy ();
    }
}
