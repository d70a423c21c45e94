/*
 * Keeps the shop catalog and runs purchases through backend messages and the platform store.
 * Product lists arrive as backend messages, and the internal and external sets each replace their
 * own earlier entries; the first external list also initializes the in-app purchaser. BuyProduct
 * records one pending product and request id. Internal items go straight to the backend, while
 * external items wait for a backend PurchaseStart reply before the store is asked, and a finished
 * store purchase is sent back for server validation. The backend's result then confirms the store
 * transaction, applies currency changes, raises Changed and clears purchasingInProgress, either at
 * once or after the card reward popup closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Data;
using Assets.Scripts.Network.Messages;
using Assets.Scripts.Shared;
using EventRaiser = Assets.Scripts.Shared.EventRaiser;
using Assets.Scripts.System.Purchases.IAP;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.System.Purchases.Products.External;
using Assets.Scripts.System.Purchases.PurchasedProducts;
using Assets.Scripts.Tutor;
using UnityEngine;
using UnityEngine.Purchasing;
using Assets.Scripts.UI_new;
using Assets.Scripts.UI_new.Popups;
using Assets.Scripts.UI_new.Popups.Message;
using Assets.Scripts.UI_new.Popups.TakeCardsFromShop;
using Assets.Scripts.UI_new.Popups.TakeResourcesFromShop;
using Assets.Scripts.UI_new.MenuMain;
using Assets.Scripts.System;
using Assets.Scripts.System.PreparedActions;

namespace Assets.Scripts.System.Purchases
{
    public class PurchasesManager
    {
        /// <summary>
        /// Raised when the purchaser is ready, when a new product list arrives and for each
        /// purchase result; subscribers tell these apart by EventType.
        /// </summary>
        public event EventHandler<PurchasesManagerEventArgs> Changed;

        private InAppPurchaser _inAppPurchaser;
        /// <summary>
        /// Internal and external products share this list. Each kind is replaced as a whole when
        /// its backend message arrives, and every entry receives the per-second tick.
        /// </summary>
        private List<IProduct> _availableProducts;
        private List<ProductTypeEnum> _productsPresentationOrder;

        private float _currentTime;
        private ShopProductsUiData _shopProductsUiData;
        private const string ShopProductsUiDataPath = "Prefabs/UI_new/MenuShop/ShopProductsUiData";

        /// <summary>
        /// Seconds reported by the backend with the internal product list. The per-second listener
        /// counts it down while it is above zero.
        /// </summary>
        public int BoostersClearTimeLeft { get; private set; }

        // 0 reserved for invalid value
        private uint _requestIndexCounter;

        /// <summary>
        /// Product and request id of the purchase started last. OnPurchaseStarted compares the
        /// server's product id with this one and reuses the request id for the store call.
        /// </summary>
        private ProductId _currentProductId;
        private uint _currentRequestId;

        private Dictionary<string, PurchaseValidationData> _unvalidatedPurchases;
        private HashSet<uint> _unvalidatedPurchasesRequestsId;

        /// <summary>
        /// Type of the last started purchase. BuyProduct refuses a new purchase only while one is
        /// in progress and this matches the requested type.
        /// </summary>
        public PurchaseTypeEnum PurchaseType;
        /// <summary>
        /// Set by BuyProduct and cleared on a failure, on a result without cards, or when the card
        /// popup closes; other code can observe it as a cell.
        /// </summary>
        public ZergRush.Cell<bool> purchasingInProgress = new ZergRush.Cell<bool>();

        public PurchasesManager()
        {

            _availableProducts = new List<IProduct>(16);
            _productsPresentationOrder = new List<ProductTypeEnum>(16);
            _inAppPurchaser = new InAppPurchaser();
            _inAppPurchaser.Changed += OnInAppPurchaserChanged;
            _requestIndexCounter = 1;
            _currentRequestId = 1;

            purchasingInProgress.value = false;


            // Each tick shortens the boosters timer and passes a second to every available
            // product. The subtraction runs only while the timer is positive, so it stops once the
            // timer reaches zero or less.
            EventRaiser.ApplicationEvents.secondsPassed.Listen((val) =>
            {
                if (BoostersClearTimeLeft > 0)
                {
                    BoostersClearTimeLeft -= val;
                }

                UpdateProducts();
            });

            // The UI data prefab is instantiated once and kept across scene loads, so icon and
            // particle lookups keep working after menus change.
            GameObject shopProductsUiDataGo = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(ShopProductsUiDataPath));
            UnityEngine.Object.DontDestroyOnLoad(shopProductsUiDataGo);
            _shopProductsUiData = shopProductsUiDataGo.GetComponent<ShopProductsUiData>();

            _currentTime = 0;
            MessageManager.Instance.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// Returns the request ids and the in-progress flag to their starting state. Product lists,
        /// presentation order and the boosters timer are left as they are.
        /// </summary>
        public void Reset()
        {
            _requestIndexCounter = 1;
            _currentRequestId = 1;

            purchasingInProgress.value = false;
        }

        public bool InAppPurchaserIsReady { get { return _inAppPurchaser.IsInitialized; } }

        public bool CanMakePayments { get { return _inAppPurchaser.CanMakePayments; } }

        public ProductTypeEnum[] GetProductsPresentationOrder()
        {
            // Returns a copy, so callers cannot alter the stored order.
            ProductTypeEnum[] result = new ProductTypeEnum[_productsPresentationOrder.Count];
            _productsPresentationOrder.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Linear filter on all three keys. Every match is cast to T, so asking for a T that a
        /// matching product does not implement throws InvalidCastException.
        /// </summary>
        public List<T> GetProducts<T>(PurchaseTypeEnum purchaseType, ProductTypeEnum groupType, ProductTypeEnum productType) where T : IProduct
        {
            List<T> result = new List<T>(8);

            for (int i = 0; i < _availableProducts.Count; i++)
            {
                if (_availableProducts[i].PurchaseType == purchaseType &&
                    _availableProducts[i].GroupType == groupType &&
                    _availableProducts[i].ProductType == productType)
                {
                    result.Add((T)_availableProducts[i]);
                }
            }

            return result;
        }

        public ModuleUiData GetModuleUiData(ProductTypeEnum productGroupType, uint kitType)
        {
            return _shopProductsUiData.GetModuleUiData(productGroupType, kitType);
        }

        public ProductPartUiData GetProductPartUiData(ProductPartTypeEnum productPartType, uint kitType)
        {
            return _shopProductsUiData.GetProductPartUiData(productPartType, kitType);
        }

        public ProductMetadata GetExternalProductMetadata(string productId)
        {
            return _inAppPurchaser.GetProductMetadata(productId);
        }

        /// <summary>
        /// Starts a purchase and returns its request id, which callers can match against RequestId
        /// in the later ProductPurchaseDone event. It returns 0, the reserved invalid id, while a
        /// purchase of the same type is running. A purchase of the other type is allowed and
        /// overwrites the pending product and request id.
        /// </summary>
        public uint BuyProduct(ProductId productId, PurchaseTypeEnum purchaseType)
        {
            if (purchasingInProgress.value)
            {
                if (purchaseType == PurchaseType) return 0;
            }

            PurchaseType = purchaseType;

            purchasingInProgress.value = true;
            _currentProductId = productId;

            // Pre-increment makes ids start at 2 after construction or Reset, because the counter
            // starts at 1; for example, three calls return 2, 3 and 4.
            _currentRequestId = ++_requestIndexCounter;
            switch (purchaseType)
            {
                case PurchaseTypeEnum.Internal:
                    // Internal products go directly to the backend with the request id, and the
                    // reply arrives as InternalProductFetched.
                    MessageManager.Instance.SendMessage(MessageTypeEnum.FetchInternalProduct, new SendingMessageData((productId as InternalProductId).Id, _currentRequestId));
                    break;

                case PurchaseTypeEnum.External:
                    // External purchases first ask the backend for permission without a request
                    // id. The answer is handled in OnPurchaseStarted, which uses _currentRequestId
                    // for the store call.
                    MessageManager.Instance.SendMessage(MessageTypeEnum.PurchaseStart, new SendingMessageData((productId as ExternalProductId).Id));
                    break;
            }

            return _currentRequestId;
        }

        private void UpdateProducts()
        {
            for (int i = 0; i < _availableProducts.Count; i++)
            {
                _availableProducts[i].SecondPassed();
            }
        }

        /// <summary>
        /// Store initialization is passed on as an event, and a finished store purchase goes to
        /// server validation. A store failure only clears the in-progress flag, with no event and
        /// no popup.
        /// </summary>
        private void OnInAppPurchaserChanged(object sender, InAppPurchaserEventArgs e)
        {
            switch (e.EventType)
            {
                case InAppPurchaserEventTypeEnum.Initialized:
                    OnChanged(new PurchasesManagerEventArgs(PurchasesManagerEventType.InAppPurchaserIsReady));
                    break;

                case InAppPurchaserEventTypeEnum.InitializeFailed:
                    break;

                case InAppPurchaserEventTypeEnum.PurchaseDone:
                    ValidatePurchase(e.PurchaseEventArgs, e.RequestIndex);
                    break;

                case InAppPurchaserEventTypeEnum.PurchaseFailed:
                    purchasingInProgress.value = false;
                    break;
            }
        }

        /// <summary>
        /// Skipped entirely while the tutorial is active, so no validation message is sent then. A
        /// store event whose request index is not the pending one gets a fresh id from the counter.
        /// For example, with counter and current id at 5, an event carrying 3 is sent as 6, so it
        /// cannot be mistaken for the pending request.
        /// </summary>
        private void ValidatePurchase(PurchaseEventArgs e, uint requestIndex)
        {
            if (Tutor.Tutor.isTutorActive)
            {
                UnityEngine.Debug.LogError("Purchase verisication in tutor");

                return;
            }
            if (requestIndex != _currentRequestId)
            {
                ++_requestIndexCounter;
                requestIndex = _requestIndexCounter;
            }

            PurchaseValidationData purchaseValidationData = new PurchaseValidationData(e.purchasedProduct);
            ValidatePurchase(purchaseValidationData, requestIndex);
        }

        /// <summary>
        /// Sends the store receipt to the backend as UTF-8 bytes, together with the product id,
        /// request id and platform index; the backend answers with a PurchaseDone message.
        /// </summary>
        private void ValidatePurchase(PurchaseValidationData data, uint requestId)
        {

            MessageManager.Instance.SendMessage(MessageTypeEnum.PurchaseDone, new SendingMessageData(
                    data.Id,
                    requestId,
                    data.Platform,
                    Encoding.UTF8.GetBytes(data.Payload)));
        }

        /// <summary>
        /// Routes backend messages by type. Each body is cast with as, and a message whose body is
        /// not the expected class is ignored. Internal fetch results and external validation
        /// results share one handler.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            switch (e.MessageType)
            {
                case ReceivedMessageTypeEnum.AvailableInternalProductData:
                    MessageBackendAvailableInternalProductData availableInternalProductDataMessage = e.Message as MessageBackendAvailableInternalProductData;
                    if (availableInternalProductDataMessage != null)
                    {
                        UpdateAvailableInternalProductData(availableInternalProductDataMessage);
                    }

                    break;

                case ReceivedMessageTypeEnum.AvailableExternalProductData:
                    MessageBackendPurchasableProductsData purchasableProductsDataMessage = e.Message as MessageBackendPurchasableProductsData;
                    if (purchasableProductsDataMessage != null)
                    {
                        UpdateAvailableExternalProductData(purchasableProductsDataMessage);
                    }

                    break;

                case ReceivedMessageTypeEnum.ProductsPresentationData:
                    MessageProductsPresentationData productsPresentationDataMessage = e.Message as MessageProductsPresentationData;
                    if (productsPresentationDataMessage != null)
                    {
                        UpdateProductPresentationOrder(productsPresentationDataMessage.ProductsOrder);
                    }

                    break;

                case ReceivedMessageTypeEnum.PurchaseStart:
                    MessageBackendPurchaseStart purchaseStartlMessage = e.Message as MessageBackendPurchaseStart;
                    if (purchaseStartlMessage != null)
                    {
                        OnPurchaseStarted(purchaseStartlMessage);
                    }

                    break;

                case ReceivedMessageTypeEnum.InternalProductFetched:
                case ReceivedMessageTypeEnum.PurchaseDone:
                    MessageBackendProductPurchased productPurchasedMessage = e.Message as MessageBackendProductPurchased;
                    if (productPurchasedMessage != null)
                    {
                        OnProductPurchaseDone(productPurchasedMessage);
                    }

                    break;
            }
        }

        /// <summary>
        /// Replaces only internal products, leaving external ones and the store setup untouched,
        /// and takes the boosters timer from the same message.
        /// </summary>
        private void UpdateAvailableInternalProductData(MessageBackendAvailableInternalProductData e)
        {
            RemoveProductsFromList(PurchaseTypeEnum.Internal);

            _availableProducts.AddRange(e.Products);

            BoostersClearTimeLeft = e.ClearTimeLeft;

            OnChanged(new PurchasesManagerEventArgs(PurchasesManagerEventType.GotAvailableInternalProductData));
        }

        private void UpdateAvailableExternalProductData(MessageBackendPurchasableProductsData e)
        {
            RemoveProductsFromList(PurchaseTypeEnum.External);

            _availableProducts.AddRange(e.Products);

            // The store is initialized only from the first external list. Later lists update the
            // catalog but not the products the store was set up with.
            if (!_inAppPurchaser.IsInitialized)
            {
                _inAppPurchaser.Initialize(GetExternalProducts());
            }

            OnChanged(new PurchasesManagerEventArgs(PurchasesManagerEventType.GotAvailableExternalProductData));
        }

        private void RemoveProductsFromList(PurchaseTypeEnum purchaseType)
        {
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // checked.
            for (int i = _availableProducts.Count - 1; i > -1; i--)
            {
                if (_availableProducts[i].PurchaseType == purchaseType)
                {
                    _availableProducts.RemoveAt(i);
                }
            }
        }

        private void UpdateProductPresentationOrder(List<ProductTypeEnum> order)
        {
            // Clears the old list, then keeps the incoming list by reference, so later changes
            // made to that list show through GetProductsPresentationOrder.
            _productsPresentationOrder.Clear();
            _productsPresentationOrder = order;
        }

        /// <summary>
        /// Backend answer to an external PurchaseStart. Result 0 with the same product id as the
        /// pending one hands the purchase to the store with the pending request id; any other
        /// answer ends the purchase and shows a popup.
        /// </summary>
        private void OnPurchaseStarted(MessageBackendPurchaseStart e)
        {
            if (e.Result == 0 && ProductId.AreProductsIdEquals(_currentProductId, e.ProductId))
            {
                // A false return means the store did not start the purchase, so the flag is
                // cleared and a generic error popup is shown.
                if (!_inAppPurchaser.BuyProduct(e.ProductId.Id, _currentRequestId))
                {
                    purchasingInProgress.value = false;
                    PopupCreatedValue popupResult = GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(MessageConsts.SomePurchaseError, MessageConsts.Button_Ok, null, false, false, true), false);
                }
            }
            else
            {
                purchasingInProgress.value = false;
                UnityEngine.Debug.LogError("PurchasesManager. Can not buy external product. Failed purchase start. "
                    + "Result: " + e.Result
                    + "; My product id: " + (_currentProductId as ExternalProductId).Id + "; Server product id: " + e.ProductId.Id);
                // The result code doubles as the popup message id. When Result is 0, the failure
                // came from a product id mismatch, and the fixed code 35 is used instead.
                MessageConsts messageConsts = (MessageConsts)(e.Result != 0 ? e.Result : (byte)35);
                PopupCreatedValue popupResult = GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(messageConsts, MessageConsts.Button_Ok, null, false, false, true), false);
            }
        }

        void OnIapDone(MessageBackendProductPurchased e)
        {
            
        }

        /// <summary>
        /// Handles the backend result for both internal fetches and validated external purchases.
        /// Result 0 is success; codes 25, 26, 28 and 29 map to specific popups, and any other
        /// unlisted code maps to a generic error. Code 48 counts as successful and confirms the
        /// store purchase, but it does not mark a product bought.
        /// </summary>
        private void OnProductPurchaseDone(MessageBackendProductPurchased e)
        {
            MessageConsts messageConsts = (MessageConsts)0;
            bool validatePurchase = false;
            bool successful = false;

            switch (e.PurchasedProduct.Result)
            {
                case 0:
                    if (e.PurchasedProduct.PurchaseType == PurchaseTypeEnum.External)
                    {
                        validatePurchase = true;
                    }
                    successful = true;

                    // Only the first product with a matching purchase type and id is told it was
                    // bought.
                    for (int i = 0; i < _availableProducts.Count; i++)
                    {
                        if ((_availableProducts[i].PurchaseType == e.PurchaseTypeEnum) &&
                            (ProductId.AreProductsIdEquals(_availableProducts[i].Id, e.ProductId)))
                        {
                            _availableProducts[i].ProductWasBought();
                            break;
                        }
                    }
                    break;
                case 25:
                    messageConsts = MessageConsts.PurchaseIsNotAvailable;
                    break;
                case 26:
                    messageConsts = MessageConsts.NotEnoughResourcesForPurchase;
                    break;
                case 28:
                    messageConsts = MessageConsts.TooMuchOil;
                    break;
                case 29:
                    messageConsts = MessageConsts.TooManyBoosters;
                    break;
                case 48:
                    validatePurchase = true;
                    successful = true;
                    break;
                default:
                    messageConsts = MessageConsts.SomePurchaseError;
                    break;
            }

            // Confirms the pending store transaction and logs revenue using the store's localized
            // price and currency code; the product id is read as an external id.
            if (validatePurchase)
            {
                string productId = (e.ProductId as ExternalProductId).Id;
                _inAppPurchaser.ConfirmPendingPurchase(productId);
                GameCore.Instance.Analytics.LogInAppPurchase(productId, _inAppPurchaser.GetProductMetadata(productId).localizedPrice,
                    _inAppPurchaser.GetProductMetadata(productId).isoCurrencyCode, 1);
            }

            if (successful)
            {
                ApplyCurrencyDelta(e);
            }

            // The event is raised for failures too, with Successful false and the backend's
            // request id, so callers waiting on a BuyProduct id get an answer either way.
            OnChanged(new PurchasesManagerEventArgs(
                PurchasesManagerEventType.ProductPurchaseDone, 
                successful, 
                e.RequestId,
                e.PurchasedProduct));

            // When there are cards to show, the flag stays set until the card popup closes;
            // otherwise the purchase ends here.
            if (successful && (e.PurchasedProduct.Cards.Count > 0))
            {
                GameCore.Instance.StartCoroutine(FinalizeRewards(e.PurchasedProduct));
            }
            else
            {
                purchasingInProgress.value = false;
            }

            if (!successful)
            {
                PopupCreatedValue popupResult = GameCore.Instance.PopupManager.CreatePopup<PopupMessage>(new PopupMessageInitArgs(messageConsts, MessageConsts.Button_Ok, null, false, false, true), false);
            }
        }

        /// <summary>
        /// Applies the backend's currency changes. Every negative amount is charged at once. Of the
        /// positive amounts, only the first of coins, oil and premium, in that order, is handled:
        /// coins go through a collect animation, and oil or premium is passed with its amount to a
        /// resource popup. Any exception inside is logged and not rethrown, so the caller still
        /// raises its event.
        /// </summary>
        void ApplyCurrencyDelta(MessageBackendProductPurchased message)
        {
            try
            {
                CurrencyDelta delta = message.PurchasedProduct.CurrencyDelta;
                
                ProductPartTypeEnum productPartType = ProductPartTypeEnum.Unknown;

                uint countForAdd = 0;

                if (delta.Coins > 0)
                {
                    productPartType = ProductPartTypeEnum.Coins;
                    countForAdd = (uint)delta.Coins;
                }
                else if (delta.Oil > 0)
                {
                    productPartType = ProductPartTypeEnum.Oil;
                    countForAdd = delta.Oil;
                }
                else if (delta.Premium > 0)
                {
                    productPartType = ProductPartTypeEnum.Premium;
                    countForAdd = (uint)delta.Premium;
                }
            
                if (delta.Coins < 0)
                {
                    GameCore.Instance.UserStorage.UpdateCoins(delta.Coins);
                }
                if (delta.Premium < 0)
                {
                    GameCore.Instance.UserStorage.UpdatePremium(delta.Premium);
                }
                if (delta.Oil < 0)
                {
                    GameCore.Instance.UserStorage.AddOil(delta.Oil);
                }

                // The product is looked up only for its kit type, which selects the particle
                // settings.
                IProduct product = _availableProducts.Find(p => p.Id == message.ProductId);

                if (productPartType != ProductPartTypeEnum.Unknown)
                {
                    if (productPartType == ProductPartTypeEnum.Coins)
                    {
                        var effect = UIConstants.instance.coinScatterEffect;

                        CoinCollectEffectController coinCollectEffect =
                            UnityEngine.Object.Instantiate(effect,
                                MenuController.current.effectCanvas, false);

                        // Coins are split into a number of pieces equal to twice the configured
                        // particle count.
                        uint fallDrops = GetProductPartUiData(productPartType, product.KitType).ParticlesCount * 2;

                        List<CoinItem> coins = new List<CoinItem>();

                        // Integer division leaves a remainder for the last piece. For example, 100
                        // coins with 3 particles gives 6 drops: five pieces of 16 and a last piece
                        // of 20.
                        uint piece = countForAdd / fallDrops;
     

                        for (int i = 0; i < fallDrops - 1; i++)
                        {
                            coins.Add(new CoinItem(){onCollectCallback = () =>
                            {
                                GameCore.Instance.UserStorage.UpdateCoins((int) piece);
                            }});

                            countForAdd -= piece;
                        }

                        // The last coin credits whatever remains after the loop. Its callback
                        // reads countForAdd when the coin is collected, and that still holds the
                        // remainder because nothing changes it afterwards.
                        coins.Add(new CoinItem()
                        {
                            onCollectCallback = () =>
                            {
                                GameCore.Instance.UserStorage.UpdateCoins((int)countForAdd);
                            }
                        });


                        // Coins fly from the drop anchor to the gold icon in the top panel, and
                        // each one credits its share when collected.
                        coinCollectEffect.Init(MenuController.current.coinDropAnchor,
                            MenuController.current.topPanel._goldIcon.iconTransform, coins);
                    }
                    else
                    {
                        GameCore.Instance.PopupManager.CreatePopup<PopupTakeResourcesFromShop>(
                            new PopupTakeResourcesFromShopInitArgs(Vector3.zero, productPartType, countForAdd,
                                GetProductPartUiData(productPartType, product.KitType).ParticlesCount), false);
                    }
                }
                
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("purchase delta apply exception: " + ex.Message + "\n" + ex.StackTrace);                    
            }
        }

        /// <summary>
        /// Shows the cards popup and waits one frame at a time until it closes, so
        /// purchasingInProgress blocks same-type purchases during that time.
        /// </summary>
        IEnumerator FinalizeRewards(PurchasedProduct p)
        {
            var popup = GameCore.Instance.PopupManager.CreatePopup<PopupTakeCardsFromShop>(
                    new PopupTakeCardsFromShopInitArgs(p, PreparedActionsManager.DummyPivots()), false);

            while (!popup.IsClosed)
            {
                yield return null;
            }

            purchasingInProgress.value = false;
        }

        /// <summary>
        /// Each external entry is cast to ExternalProduct, the form that store initialization
        /// takes.
        /// </summary>
        private List<ExternalProduct> GetExternalProducts()
        {
            List<ExternalProduct> externalProducts = new List<ExternalProduct>(8);

            for (int i = 0; i < _availableProducts.Count; i++)
            {
                if (_availableProducts[i].PurchaseType == PurchaseTypeEnum.External)
                {
                    externalProducts.Add((ExternalProduct)_availableProducts[i]);
                }
            }

            return externalProducts;
        }

        private void OnChanged(PurchasesManagerEventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            EventHandler<PurchasesManagerEventArgs> handler = Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    /// <summary>
    /// Carries one Changed notification. The short constructor, used for readiness and catalog
    /// events, leaves Successful false, RequestId 0 and PurchasedProduct null.
    /// </summary>
    public class PurchasesManagerEventArgs : EventArgs
    {
        public readonly PurchasesManagerEventType EventType;
        public readonly bool Successful;
        public readonly uint RequestId;
        public readonly PurchasedProduct PurchasedProduct;

        public PurchasesManagerEventArgs(PurchasesManagerEventType eventType, bool successful, uint requestId, PurchasedProduct purchasedProduct)
        {
            EventType = eventType;
            Successful = successful;
            RequestId = requestId;
            PurchasedProduct = purchasedProduct;
        }

        public PurchasesManagerEventArgs(PurchasesManagerEventType eventType)
        {
            EventType = eventType;
        }
    }

    /// <summary>
    /// A purchase record in the form sent for validation. It can be built from a store product or
    /// from JSON, and written back to JSON with the same field names.
    /// </summary>
    class PurchaseValidationData
    {
        public readonly string TransactionId;
        public readonly string Id;
        public readonly byte Platform;
        public readonly string Payload;


        public const string TransactionIdFieldName = "TransactionId";
        public const string IdFieldName = "Id";
        public const string PlatformFieldName = "Platform";
        public const string PayloadFieldName = "Payload";

        public PurchaseValidationData(string transactionId, string id, byte platform, string payload)
        {
            TransactionId = transactionId;
            Id = id;
            Platform = platform;
            Payload = payload;
        }

        /// <summary>
        /// Reads the transaction id, product id and receipt from the store product, and the
        /// platform index from GameCore.
        /// </summary>
        public PurchaseValidationData(UnityEngine.Purchasing.Product product)
        {
            TransactionId = product.transactionID;
            Id = product.definition.id;
            Payload = GetPayload(product);
            Platform = GameCore.Instance.PlatformIndex;
        }

        /// <summary>
        /// Returns null when the JSON is missing or null, or when any of the four fields cannot be
        /// read. The platform is read as an int and cast to byte, keeping its low eight bits.
        /// </summary>
        public static PurchaseValidationData CreatePurchaseValidationData(JSONObject json)
        {
            if ((json != null) && (!json.IsNull))
            {
                bool result = true;

                string transactionId = null;
                result &= json.GetField(ref transactionId, TransactionIdFieldName, null);

                string id = null;
                result &= json.GetField(ref id, IdFieldName, null);

                int platformInt = 0;
                result &= json.GetField(ref platformInt, PlatformFieldName, null);

                string payload = null;
                result &= json.GetField(ref payload, PayloadFieldName, null);

                if (result)
                {
                    PurchaseValidationData data = new PurchaseValidationData(transactionId, id, (byte)platformInt, payload);
                    return data;
                }                
            }

            return null;
        }

        /// <summary>
        /// Writes the same four fields that CreatePurchaseValidationData reads, with the platform
        /// widened to int.
        /// </summary>
        public JSONObject GetDataJson()
        {
            JSONObject wrapper = new JSONObject();

            wrapper.AddField(TransactionIdFieldName, TransactionId);
            wrapper.AddField(IdFieldName, Id);
            wrapper.AddField(PlatformFieldName, (int)Platform);
            wrapper.AddField(PayloadFieldName, Payload);

            return wrapper;
        }

        public override string ToString()
        {
            return "TransactionId: " + TransactionId + "; Id: " + Id + "; Platform: " + Platform + "; Payload: " + Payload;
        }

        /// <summary>
        /// The payload is the store receipt as given.
        /// </summary>
        string GetPayload(UnityEngine.Purchasing.Product product)
        {
            string payload = string.Empty;
            payload = product.receipt;

            return payload;
        }
    }
}
