/*
 * Drives the in-app purchase screens: Awake creates a UnityIAPInterface wrapper, Start begins
 * store initialization, and the wrapper calls back through the static instance to fill prices in
 * InitializePage and to report purchases in PurchaseConfirmed. PurchaseConfirmed turns a product
 * ID into an unlock or a diamond grant, promotes a free user and closes the purchase dialog. A
 * first-day flag, derived from a day of year stored in PlayerPrefs, swaps the full-version
 * purchase for the promo product and shows the promo price on the full-version label.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class IAPInterface : MonoBehaviour
{
  public const string IAP_PROMO_VERSION = "special_version";
  public const string IAP_FULL_VERSION = "full_version";
  public const string IAP_DIAMONDS_10 = "diamonds_10";
  public const string IAP_DIAMONDS_40 = "diamonds_40";
  public const string IAP_DIAMONDS_100 = "diamonds_100";
  public const string IAP_DIAMONDS_200 = "diamonds_200";

  bool debug = false;

  public enum STATUS
  {
    INIT_REQUEST, INIT_IN_PROGRESS, DONE, FAILED
  }
  public static STATUS status;
  public static IAPInterface instance;

  const int NUMBER_OF_RESULT = 9;
  public Text[] text_result = new Text[NUMBER_OF_RESULT];
  public string error { get { return iapInterface.error; } }

  public Text text_TitleFullVersion;
  public Text text_PriceFullVersion;

  public Text text_TitleDiamonds_10;
  public Text text_PriceDiamonds_10;

  public Text text_TitleDiamonds_40;
  public Text text_PriceDiamonds_40;

  public Text text_TitleDiamonds_100;
  public Text text_PriceDiamonds_100;

  public Text text_TitleDiamonds_200;
  public Text text_PriceDiamonds_200;

  public GameObject gameObject_Diamonds_10;
  public GameObject gameObject_Video;
  public GameObject gameObject_FullVersion;
  public GameObject gameObject_Restore;

  public GameObject gameObject_PromoIcon;
  /// <summary>
  /// True while the promo offer applies; CheckFirstDay recomputes it, and ShowPromoDialog sets it
  /// directly the first time it stores the day.
  /// </summary>
  private bool firstDay;
  public GameObject gameObject_PromoDialog;
  public GameObject gameObject_ParentsDialog;
  public GameObject gameObject_PurchaseDialog;
  public GameObject gameObject_PromoRestore;

  public Text text_parentsExpr;
  public Text text_parentsTitle;
  /// <summary>
  /// Compared with the button index passed to OnClickResult to decide whether the parents' check
  /// passed.
  /// </summary>
  private int goodChoice;

  UnityIAPInterface iapInterface;

  public Text text_PromoDesc;
  public Text text_PromoDescLimit;
  public Text text_PromoIcon;
  public Text text_PromoPrice;
  public Text text_PromoNo;

  private void Awake()
  {
    if (instance != null)
      Debug.LogError("duplicate singleton");

    instance = this;

    iapInterface = new UnityIAPInterface();
    gameObject_PromoDialog.SetActive(false);
  }

  private void Start()
  {
    gameObject_Restore.SetActive(false);
    gameObject_PromoRestore.SetActive(false);
    // Initialize only proceeds when the wrapper is in READY, the state its constructor sets, so a
    // second call just logs an error.
    iapInterface.Initialize();

    text_parentsTitle.text = Local.Get("Ask Your Parents");

    CheckFirstDay();
  }

  public void InitializePage(string productID, string title, string price)
  {
    // Titles are fixed strings; the store's localized title argument is not used, and unknown IDs
    // are ignored.
    switch (productID)
    {
      case IAP_PROMO_VERSION:
        text_PromoPrice.text = price;
        break;
      case IAP_DIAMONDS_10:
        text_PriceDiamonds_10.text = price;
        text_TitleDiamonds_10.text = "10";
        break;
      case IAP_DIAMONDS_40:
        text_PriceDiamonds_40.text = price;
        text_TitleDiamonds_40.text = "40";
        break;
      case IAP_DIAMONDS_100:
        text_PriceDiamonds_100.text = price;
        text_TitleDiamonds_100.text = "100";
        break;
      case IAP_DIAMONDS_200:
        text_PriceDiamonds_200.text = price;
        text_TitleDiamonds_200.text = "200";
        break;
      case IAP_FULL_VERSION:
        text_PriceFullVersion.text = price;
        text_TitleFullVersion.text = "Full Version";
        break;
    }
  }

  public void ShowPurchasePage()
  {
    gameObject_PurchaseDialog.SetActive(true);
    Game.Punch(gameObject_PurchaseDialog);
    RefreshPurchasePage();
    ShowParentsPage();
  }

  public void Purchase(string productID)
  {
    // During the promo period a full-version click buys the promo product instead; both map to the
    // same unlock in PurchaseConfirmed.
    if (firstDay && productID == IAP_FULL_VERSION)
      productID = IAP_PROMO_VERSION;
    iapInterface.Purchase(productID);
  }

  public void HideParentsExpression()
  {
    gameObject_ParentsDialog.SetActive(false);
  }

  public void OnClickResult(int choice)
  {
    // the result panel is hidden
    gameObject_ParentsDialog.SetActive(false);
    // On a correct answer an open promo dialog starts the promo purchase, and with the purchase
    // dialog closed the StateConfig personal-data screen is shown; a wrong answer closes the
    // purchase dialog.
    if (goodChoice == choice)
    {
      // Promo
      if (gameObject_PromoDialog.activeInHierarchy)
      {
        gameObject_PromoDialog.SetActive(false); // avoid recall
        GameFlowService.instance.OnClick_Purchase(IAP_PROMO_VERSION);
      }

      // purchase
      if (!gameObject_PurchaseDialog.activeInHierarchy)
      {
        var pm = Process.GetProcess<StateConfig>();
        if (pm != null)
          pm.ShowPersonnalData();
      }
    }
    else
    {
      gameObject_PurchaseDialog.SetActive(false);
    }
  }

  /// <summary>
  /// Maps product IDs to actions for PurchaseConfirmed: 0 unlocks the full version for both the
  /// full and promo products, and 1 to 4 add 10, 40, 100 or 200 diamonds.
  /// </summary>
  static Dictionary<string, int> inapp_action = new Dictionary<string, int>(6)
  {
    {IAP_FULL_VERSION, 0},
    {IAP_PROMO_VERSION, 0},
    {IAP_DIAMONDS_10, 1},
    {IAP_DIAMONDS_40, 2},
    {IAP_DIAMONDS_100, 3},
    {IAP_DIAMONDS_200, 4}
  };

  public void PurchaseConfirmed(string productID)
  {
    int cmd;
    // A null or unlisted ID only logs an analytics event, but the user promotion and dialog
    // closing below still run.
    if (productID != null && inapp_action.TryGetValue(productID, out cmd))
    {
      switch (cmd)
      {
        case 0:
          gameObject_PromoDialog.SetActive(false);
          GameFlowService.instance.Unlock(FLOW.FULL_VERSION);
          break;
        case 1:
          GameFlowService.instance.AddDiamonds(10);
          break;
        case 2:
          GameFlowService.instance.AddDiamonds(40);
          break;
        case 3:
          GameFlowService.instance.AddDiamonds(100);
          break;
        case 4:
          GameFlowService.instance.AddDiamonds(200);
          break;
      };
    }
    else
    {
      GoogleAnalytics.LogEvent("Buy", "Unknown ProductID", "product=" + productID);
    }

    // promote to User
    if (Game.instance.gameData.user.role == USER_ROLE.USER_FREE)
    {
      Game.instance.gameData.user.role = USER_ROLE.USER;
      UnityInterface.instance.saveUserRequest = true;
      Game.instance.StartCoroutine(GoogleCloudInterface.instance.SaveUser());
    }

    gameObject_PurchaseDialog.SetActive(false);
  }

  public string GetInternalStatus()
  {
    return iapInterface.status.ToString();
  }

  public void CheckFirstDay()
  {
    // first day
    if (PlayerPrefs.HasKey("dtx"))
    {
      // The day is only written by ShowPromoDialog, so until the promo dialog has been shown the
      // flag stays false.
      var day = PlayerPrefs.GetInt("dtx");
      var today = System.DateTime.Now;
      // The offer holds on the stored day of year and the day after; with 100 stored, days 100 and
      // 101 give true and day 102 gives false.
      if (today.DayOfYear == day
          || System.DateTime.Now.DayOfYear == day + 1)
      {
        //  new day during first buy
        firstDay = true;
      }
      else
      {
        // remove offer promo
        firstDay = false;
      }
    }
    else
    {
      // remove offer promo
      firstDay = false;
    }
  }

  public void CheckVideoToWin()
  {
    // hide brougth page
    if (gameObject_PurchaseDialog.activeInHierarchy)
    {
      // Closing an open purchase dialog through the video path grants one diamond before the video
      // is launched.
      GameFlowService.instance.AddDiamonds(1);
      gameObject_PurchaseDialog.SetActive(false);
    }

    // launch video
    var process = Process.GetProcess<StateDetailLevel>();
    if (process != null)
    {
      if (YoutubeInterface.instance.lockedIcon.activeInHierarchy)
        YoutubeInterface.instance.lockedIcon.SetActive(false);
      if (process != null) process.OnClickHelp();
    }
  }

  /// <summary>
  /// Always hides the parents dialog and returns false, so callers that test the result go straight
  /// on.
  /// </summary>
  public bool ShowParentsPage()
  {
    gameObject_ParentsDialog.SetActive(false);
    return false;
  }

  public void RefreshPurchasePage()
  {
    // full
    CheckFirstDay();
    if (firstDay)
    {
      // The label takes whatever InitializePage last wrote for the promo product.
      text_PriceFullVersion.text = text_PromoPrice.text;
      gameObject_PromoIcon.SetActive(true);
    }
    else
    {
      gameObject_PromoIcon.SetActive(false);
    }

    // The video button follows whether the ad library reports the rewarded video ready, checked on
    // every refresh.
    if (UnityAdsInterface.instance.IsInterstitialReady("rewardedVideo"))
      gameObject_Video.SetActive(true);
    else
      gameObject_Video.SetActive(false);

    if (GameFlowService.instance.IsUnlocked(FLOW.FULL_VERSION))
      gameObject_FullVersion.SetActive(false);
    else
      gameObject_FullVersion.SetActive(true);
  }

  public void OnClickRestore()
  {
    iapInterface.RestorePurchases();
  }

  public void OnClick_PromoDialogBuy()
  {
    if (!ShowParentsPage())
    {
      GameFlowService.instance.OnClick_Purchase(IAP_PROMO_VERSION);
      gameObject_PromoDialog.SetActive(false);
    }
  }

  public void ShowPromoDialog()
  {
    // The first showing stores today's day of year, which starts the promo period counted by
    // CheckFirstDay; later showings only recompute the flag.
    if (PlayerPrefs.HasKey("dtx"))
    {
      CheckFirstDay();
    }
    else
    {
      PlayerPrefs.SetInt("dtx", System.DateTime.Now.DayOfYear);
      firstDay = true;
    }

    GoogleAnalytics.LogEvent("Show", "PROMO PAGE", string.Empty);
    gameObject_PromoDialog.SetActive(true);
    text_PromoIcon.text = Local.Get("Full Version");
    text_PromoDesc.text = Local.Get("WELCOME PROMO 1") + "\n"
      + Local.Get("WELCOME PROMO 2") + "\n\n" + Local.Get("WELCOME PROMO 3");
    text_PromoDescLimit.text = Local.Get("WELCOME LIMIT");
    text_PromoNo.text = Local.Get("NO");
    if (firstDay)
    {
      text_PriceFullVersion.text = text_PromoPrice.text;
    }
  }
}
