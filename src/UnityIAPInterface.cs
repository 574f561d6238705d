using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;

public class UnityIAPInterface : IStoreListener
{

  public enum STATUS
  {
    NONE, READY, INITIALIZING, INIT_OK, FAILED, FULL_VERSION, FREE_VERSION
  }

  private bool debug = false;

  // The Unity Purchasing system.
  private IStoreController controller;
  // The store-specific Purchasing subsystems.
  private IExtensionProvider extensions;

  private CrossPlatformValidator validator;

  Product fullVersionProduct;

  public STATUS status;
  public string error;
  static Action<bool> bm;

  public UnityIAPInterface()
  {
    status = STATUS.READY;
  }

  public void Initialize()
  {
    if (status != STATUS.READY)
    {
      Debug.LogError("Initialize impossible: iap not ready");
      return;
    }

    if (debug)
      Debug.Log("Initialize()");

    // Create a builder, first passing in a suite of Unity provided stores.
    var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

    builder.AddProduct("full_version", ProductType.NonConsumable);
    builder.AddProduct("special_version", ProductType.NonConsumable);
    builder.AddProduct("diamonds_10", ProductType.Consumable);
    builder.AddProduct("diamonds_40", ProductType.Consumable);
    builder.AddProduct("diamonds_100", ProductType.Consumable);
    builder.AddProduct("diamonds_200", ProductType.Consumable);

    status = STATUS.INITIALIZING;

    validator = new UnityEngine.Purchasing.Security.CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

    UnityPurchasing.Initialize(this, builder);
  }

  public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
  {
    if (debug)
      Debug.Log("OnInitialized()");

    status = STATUS.INIT_OK;

    // Overall Purchasing system, configured with products for this application.
    this.controller = controller;
    // Store specific subsystem, for accessing device-specific store features.
    this.extensions = extensions;

    foreach (var controllerProduct in controller.products.all)
    {
      if (controllerProduct.definition.id == IAPInterface.IAP_FULL_VERSION ||
        controllerProduct.definition.id == IAPInterface.IAP_PROMO_VERSION)
      {
        if (controllerProduct.receipt != null)
          CheckFullversion(controllerProduct);
      }

      IAPInterface.instance.InitializePage(controllerProduct.definition.id, controllerProduct.metadata.localizedTitle, controllerProduct.metadata.localizedPriceString);
    }
  }

  void CheckFullversion(Product product)
  {
    if (product != null)
    {
      if (product.receipt == null)
      {
        if (debug)
          Debug.LogError("Cannot find product IAP_FULL_VERSION");
        GameFlowService.instance.Relock(FLOW.FULL_VERSION);
      }
      else
      {
        if (debug)
          Debug.Log("Find product IAP_FULL_VERSION");
        IAPInterface.instance.gameObject_PromoDialog.SetActive(false);
        GameFlowService.instance.Unlock(FLOW.FULL_VERSION);
      }
    }
    else
    {
      GoogleAnalytics.LogEvent("Error", "UnityIAPInterface", "NULL product IAP_FULL_VERSION");
      Debug.LogError("NULL product IAP_FULL_VERSION");
    }
  }

  public void OnInitializeFailed(InitializationFailureReason error)
  {
    status = STATUS.FAILED;
    GoogleAnalytics.LogEvent("Error", "UnityIAPInterface", "Init failed " + error +" " + GoogleAnalytics.instance.GetInstaller());
  }

  private bool IsInitialized()
  {
    // Only say we are initialized if both the Purchasing references are set.
    return controller != null && extensions != null;
  }

  public void Purchase(string productId)
  {
    try
    {
      if (IsInitialized())
      {
        // ... look up the Product reference with the general product identifier and the Purchasing 
        // system's products collection.
        var product = controller.products.WithID(productId);

        // If the look up found a product for this device's store and that product is ready to be sold ... 
        if (product != null && product.availableToPurchase)
        {
          if (debug)
            Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
          // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
          controller.InitiatePurchase(product);
        }
        else
        {
          Debug.Log("BuyProductID (" + productId + "): FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
      }
      else
      {
        if (debug)
          Debug.Log("BuyProductID FAIL. Not initialized.");
        GoogleAnalytics.LogEvent("Error", "UnityIAPInterface", "BuyProductID FAIL. Not initialized.");
      }
    }
    catch (Exception e)
    {
      GoogleAnalytics.LogEvent("Error", "UnityIAPInterface", "BuyProductID failed " + e.ToString());

      if (debug)
        Debug.LogError("BuyProductID: FAIL. Exception during purchase. " + e);
    }
  }

  // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
  // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
  public void RestorePurchases()
  {
    if (!IsInitialized())
    {
      Debug.Log("RestorePurchases FAIL. Not initialized.");
      return;
    }

    if (Application.platform == RuntimePlatform.IPhonePlayer ||
          Application.platform == RuntimePlatform.OSXPlayer)
    {
      Debug.Log("RestorePurchases started ...");

      // Fetch the Apple store-specific subsystem.
      var apple = extensions.GetExtension<IAppleExtensions>();
      // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
      // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
      apple.RestoreTransactions((result) =>
      {
        Debug.Log("RestorePurchases continuing: " + result +
                  ". If no further messages, no purchases available to restore.");
      });
    }
    else
    {
      Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
    }
  }

  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
  {
    error = null;

    var orderID = UnityEngine.Random.Range(10, 1000000).ToString();

#if !UNITY_EDITOR
    if (Application.platform == RuntimePlatform.Android ||
      Application.platform == RuntimePlatform.IPhonePlayer ||
      Application.platform == RuntimePlatform.OSXPlayer)
    {
      try
      {
        // If the receipt is valid, the result will be an IPurchaseReceipt[] containing
        // an IPurchaseReceipt for each item that was purchased. If the receipt was
        // invalid, the call will throw an IAPSecurityException.
        var result = validator.Validate(e.purchasedProduct.receipt);
        Debug.Log("Receipt is valid. Contents:");
        foreach (IPurchaseReceipt productReceipt in result)
        {
          orderID = productReceipt.transactionID;

          if (debug)
          {
            Debug.Log(productReceipt.productID);
            Debug.Log(productReceipt.purchaseDate);
            Debug.Log(productReceipt.transactionID);
          }
          if (debug)
          {
            GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
            if (null != google)
            {
              Debug.Log(google.purchaseState);
              Debug.Log(google.purchaseToken);
            }

            AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
            if (null != apple)
            {
              Debug.Log(apple.originalTransactionIdentifier);
              Debug.Log(apple.subscriptionExpirationDate);
              Debug.Log(apple.cancellationDate);
              Debug.Log(apple.quantity);
            }
          }
        }
      }
      catch (IAPSecurityException ex)
      {
        GoogleAnalytics.LogEvent("Invalid receipt", ex.ToString().Substring(0, 40), Game.instance.gameData.user.ID);
        return PurchaseProcessingResult.Complete;
      }
    }
#endif

    var product = e.purchasedProduct;
    {
      if (product != null && product.definition != null)
      {
        var pid = product.definition.id;
        if (!GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION))
        {
          UnityEngine.Analytics.Analytics.Transaction(pid,
            product.metadata.localizedPrice,
            product.metadata.isoCurrencyCode, product.receipt,
            receiptSignature: null);

          GoogleAnalytics.LogTransaction(orderID, pid, product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
          GoogleAnalytics.LogEvent("Buy", pid, product.metadata.localizedPrice.ToString());
        }
        IAPInterface.instance.PurchaseConfirmed(pid);
      }
    }
    return PurchaseProcessingResult.Complete;
  }

  public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
  {
    if (p != PurchaseFailureReason.UserCancelled)
    {
      GoogleAnalytics.LogEvent("Error", "UnityIAPInterface", "Purchase failed " + p);
      if (debug)
        Debug.LogError("OnPurchaseFailed " + p);
    }
  }
}
