using System;
using System.Collections.Generic;
using Assets.Scripts.Cards;
using Assets.Scripts.Logic.Shared;
using Assets.Scripts.System.Loyalty;
using Assets.Scripts.System.Purchases.Products;
using Assets.Scripts.UI_new.ChildMenus.Expeditions.TakeCards.Cards;
using Assets.Scripts.UI_new.InBattle.SwapMenu;

namespace Core.Analytics
{
    /// <summary>
    /// Analytics sink for the whole game. Every member returns void, so callers get nothing back
    /// and cannot tell whether an event was recorded.
    /// </summary>
    public interface IAnalytics
    {
        /// <summary>
        /// Регистрация всех необходимых служб аналитики
        /// </summary>
        /// <param name="userId">GUID пользователя</param>
        void Initialize(Guid userId);

        /// <summary>
        /// Сообщение о запуске приложения.
        /// Вызывать только при полноценном старте приложения 
        /// (а не при любом возврате в приложение из фона, 
        /// для этих случаев существует вызов <see cref="LogSessionPause"/>).
        /// </summary>
        void LogSessionStart();

        /// <summary>
        /// Сообщение об остановке приложения
        /// </summary>
        void LogSessionStop();

        /// <summary>
        /// Сообщение о уходе/возвращении приложения в фон
        /// </summary>
        /// <param name="isPaused">true - игра перешла в состояние фонового режима; false - возврат из фонового режима</param>
        void LogSessionPause(bool isPaused);

        /// <summary>
        /// Регистрация запроса на токен уведомлений APN
        /// </summary>
        /// <param name="token">Полученный токен</param>
        void RegisterUninstallApple(byte[] token);

        /// <summary>
        /// Записать о проведении внутренней покупки
        /// </summary>
        /// <param name="productId">Идентификатор продукта</param>
        /// <param name="revenue">Цена в валюте</param>
        /// <param name="currency">ISO-код валюты</param>
        /// <param name="quantity">Количество (не определено)</param>
        void LogInAppPurchase(string productId, decimal revenue, string currency, int quantity);

        /// <summary>
        /// Сообщает аналитике о восстановлении потерянного сетевого подключения
        /// </summary>
        void LogRestoreNetwork();

        /// <summary>
        /// Сообщение об обновлении идентификатора пользователя.
        /// Должно вызываться практически сразу при запуске, в идеальном случае, после
        /// того, как сервер гарантированно подтвердил идентификатор пользователя.
        /// </summary>
        void UpdateUser(Guid userId, bool isNew);

        /// <summary>
        /// Подтвердить завершение определённого шага обучения
        /// </summary>
        /// <param name="stepId">Завершённый шаг</param>
        void LogTutorialStep(int stepId);

        /// <summary>
        /// Записать информацию о том, что игрок вошёл в указанный этап обучения
        /// </summary>
        /// <param name="stepId">Вошёл в этап (на этом этапе сейчас)</param>
        void LogTutorialEnterStep(int stepId);

        /// <summary>
        /// Записать информацию о том, что игрок вышел из указанного этапа обучения
        /// </summary>
        /// <param name="stepId">Вышел из этапа (больше на этом этапе не будет)</param>
        void LogTutorialExitStep(int stepId);

        /// <summary>
        /// Записать в журнал информацию о переходе в указанном меню
        /// </summary>
        /// <param name="name">Имя меню, в которое игрок зашёл</param>
        void LogChangeMenu(string name);

        /// <summary>
        /// Записать в журнал информацию об открытии уведомления с указанным названием
        /// </summary>
        /// <param name="popup">Название уведомления</param>
        void LogShowCommonPopup(string popup);

        /// <summary>
        /// Записать в журнал информацию о закрытии уведомления с указанным названием
        /// </summary>
        /// <param name="popup">Название уведомления</param>
        void LogCloseCommonPopup(string popup);

        /// <summary>
        /// Записать в журнал информацию об открытии окошка подсказок ресурсов
        /// </summary>
        /// <param name="type">Тип подсказки (монетки, масло, премиум)</param>
        void LogResourceHintShow(string type);

        /// <summary>
        /// Записать в журнал информацию о закрытии окошка подсказок ресурсов
        /// </summary>
        /// <param name="type">Тип подсказки (монетки, масло, премиум)</param>
        void LogResourceHintClose(string type);

        /// <summary>
        /// Takes a free-form string; this interface defines no format, so callers and each
        /// implementation must agree on one.
        /// </summary>
        void LogDeveloperData(string data);

        /// <summary>
        /// Записать в журнал информацию об открытии меню выбора карточек
        /// </summary>
        void LogShowScreenCards();

        /// <summary>
        /// Записать в журнал информацию о закрытии меню выбора карточек
        /// </summary>
        void LogCloseScreenCards();

        /// <summary>
        /// Записать в журнал информацию о том, что произведено действие с карточкой в соответствующем меню
        /// </summary>
        /// <param name="card">Информация о карточке</param>
        /// <param name="type">Название действия</param>
        void LogCardExtendClick(CardData card, CardExtendType type);

        /// <summary>
        /// Записать в журнал информацию о том, что произведено действие с карточкой в соответствующем меню
        /// </summary>
        /// <param name="card">Информация о карточке</param>
        /// <param name="type">Название действия</param>
        void LogCardManageClick(CardData card, CardManageType type);

        /// <summary>
        /// Записать в журнал информацию о том, что произведён клик по карточке
        /// </summary>
        /// <param name="card">Информация о карточке</param>
        /// <param name="isInDeck">true - карта из колоды; false - карта из руки</param>
        void LogCardClick(CardData card, bool isInDeck);

        /// <summary>
        /// Подтвердить открытие меню карточек определённо причиной
        /// </summary>
        /// <param name="callPlace">Место открытия (расположение кнопки для открытия)</param>
        void SetCallPlace(string callPlace);

        /// <summary>
        /// Записать в журнал информацию об открытии окна просмотра карты
        /// </summary>
        /// <param name="card">Информация о карточке</param>
        void LogCardInfoShow(CardData card);

        /// <summary>
        /// Записать в журнал информацию о закрытии окна просмотра карты
        /// </summary>
        /// <param name="card">Информация о карточке</param>
        void LogCardInfoClose(CardData card);

        /// <summary>
        /// Записать в журнал информацию о смене колоды
        /// </summary>
        /// <param name="deckIndex">Номер колоды</param>
        /// <param name="islandId">Айди выбранного острова</param>
        /// <param name="cards">Набор карточек</param>
        void LogChangeDeck(byte deckIndex, IslandIdEnum islandId, List<CardIdEnum> cards);

        /// <summary>
        /// Записать в журнал информацию об очищении колоды
        /// </summary>
        /// <param name="deckIndex">Номер колоды</param>
        void LogClearDeck(byte deckIndex);

        /// <summary>
        /// Записать в журнал информацию об улучшении карты
        /// </summary>
        /// <param name="card">Информация о карточке</param>
        /// <param name="newLevel">Новый уровень карточки, который будет установлен после удачного улучшения</param>
        void LogUpgradeCard(CardData card, int newLevel);

        /// <summary>
        /// Записать в журнал информацию о нажатии на кнопку с островом (выбор острова)
        /// </summary>
        void LogIslandButtonClick();

        /// <summary>
        /// Записать в журнал информацию о нажатии на само изображение острова в выбранном меню карточек
        /// </summary>
        void LogIslandImageClick();

        /// <summary>
        /// Записать в журнал информацию о перелистывании в сторону указанного острова
        /// </summary>
        /// <param name="islandId">Идентификатор острова</param>
        /// <param name="side">Сторона перелистывания</param>
        void LogScrollIslandInPopup(IslandIdEnum islandId, ScrollSide side);

        /// <summary>
        /// Записать в журнал информацию о выборе острова
        /// </summary>
        /// <param name="islandId">Идентификатор острова в колоде</param>
        void LogSelectIsland(IslandIdEnum islandId);

        /// <summary>
        /// Записать в журнал информацию об открытии меню расширенной информации острова
        /// </summary>
        /// <param name="islandId">Идентификатор острова</param>
        void LogShowSelectIslandPopup(IslandIdEnum islandId);

        /// <summary>
        /// Записать в журнал информацию о закрытии меню расширенной информации острова
        /// </summary>
        /// <param name="islandId">Идентификатор острова</param>
        void LogCloseSelectIslandPopup(IslandIdEnum islandId);

        /// <summary>
        /// Записать в журнал о том, что началось открытие окна битвы
        /// </summary>
        void LogShowScreenBattle();

        /// <summary>
        /// Записать в журнал о том, что произошло закрытие окна битвы
        /// </summary>
        void LogCloseScreenBattle();

        /// <summary>
        /// Записать в журнал информацию о запуске обучающего боя
        /// </summary>
        void LogTrainingCombat();

        /// <summary>
        /// Записать в журнал информацию о начале поиска противника
        /// </summary>
        void LogStartSearchCombat();

        /// <summary>
        /// Записать в журнал информацию об отмене поиска противника
        /// </summary>
        void LogCancelSearchCombat();

        /// <summary>
        /// Записать в журнал информацию об открытии меню расширенного ворота
        /// </summary>
        void LogOpenDotMenu();

        /// <summary>
        /// Записать в журнал информацию о закрытии меню расширенного ворота
        /// </summary>
        void LogCloseDotMenu();

        /// <summary>
        /// Записать в журнал информацию о переходе через расширенные ворота
        /// </summary>
        /// <param name="menu">Название соответствующего элемента</param>
        void LogDotMenuJump(DotMenuJumps menu);

        /// <summary>
        /// Записать в журнал информацию об открытии меню лиг
        /// </summary>
        void LogShowLeaguesMenu();

        /// <summary>
        /// Записать в журнал информацию о закрытии меню лиг
        /// </summary>
        void LogCloseLeaguesMenu();

        /// <summary>
        /// Записать в журнал информацию об открытии информации выбранной лиги
        /// </summary>
        /// <param name="leagueId">Идентификатор лиги</param>
        void LogShowLeagueInfo(int leagueId);

        /// <summary>
        /// Записать в журнал информацию о закрытии информации выбранной лиги
        /// </summary>
        /// <param name="leagueId">Идентификатор лиги</param>
        void LogCloseLeagueInfo(int leagueId);

        /// <summary>
        /// Записать в журнал информацию о начале боя
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        void LogShowInBattle(Guid combatId);

        /// <summary>
        /// Записать в журнал информацию о завершении боя
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        void LogCloseInBattle(Guid combatId);

        /// <summary>
        /// Записать в журнал информацию о запуске боя для определённого острова с набором карт
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="islandId">Идентификатор острова</param>
        /// <param name="cards">Выбранные для боя карты</param>
        void LogStartCombat(Guid combatId, IslandIdEnum islandId, List<CardIdEnum> cards);

        /// <summary>
        /// Записать в журнал информацию о завершении боя с определённым результатом
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="winner">Состав победителя</param>
        /// <param name="towerHealt">Оставшееся здоровье (<code>пустышка</code>, слишком накладно вычислять его отдельно)</param>
        void LogCombatEnded(Guid combatId, Winner winner, byte towerHealt = 0);

        /// <summary>
        /// Записать в журнал информацию о неудачном/прерванном бое
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="reason">Причина провала</param>
        void LogCombatInterrupted(Guid combatId, CombatInterruptReason reason);

        /// <summary>
        /// Записать в журнал информацию о том, что показано окно результатов боя
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        void LogShowCombatResult(Guid combatId);

        /// <summary>
        /// Записать в журнал информацию о том, что закрыто окно результатов боя
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        void LogCloseCombatResult(Guid combatId);

        /// <summary>
        /// Записать в журнал информацию об успешно созданном юните
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="obj">Ссылка на юнита</param>
        void LogCombatUnitSpawn(Guid combatId, GameObjectBase obj);

        /// <summary>
        /// Записать в журнал информацию об успешно уничтоженном юните
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="obj">Ссылка на юнита</param>
        void LogCombatUnitDie(Guid combatId, GameObjectBase obj);

        /// <summary>
        /// Записать в журнал информацию о том, что игрок выбрал карту для использования в бою
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="cardData">Информация о выбранной карте</param>
        void LogPutCardToHand(Guid combatId, CardData cardData);

        /// <summary>
        /// Записать в журнал информацию об открытии меню обмена карточек
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="swapData">Информация обмена</param>
        void LogShowExchangeCards(Guid combatId, CardSwapData[] swapData);

        /// <summary>
        /// Записать в журнал информацию о закрытии меню обмена карточек
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="swapData">Информация обмена</param>
        void LogCloseExchangeCards(Guid combatId, CardSwapData[] swapData);

        /// <summary>
        /// Записать в журнал информацию о том, что был вызван диалог выбора Эмоций
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        void LogShowEmojiPane(Guid combatId);

        /// <summary>
        /// Записать в журнал информацию о том, что был закрыт диалог отсылки эмоций
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        void LogHideEmojiPane(Guid combatId);

        /// <summary>
        /// Записать в журнал информацию о том, что была отправлена эмоция на сервер
        /// </summary>
        /// <param name="combatId">Идентификатор боя</param>
        /// <param name="emojiId">Идентификатор выбранной эмоции</param>
        void LogShowEmoji(Guid combatId, byte emojiId);

        /// <summary>
        /// Записать в журнал информацию о том, что было показано меню экспедиций
        /// </summary>
        void LogShowScreenExpeditions();

        /// <summary>
        /// Записать в журнал информацию о том, что было закрыто меню экспедиций
        /// </summary>
        void LogCloseScreenExpeditions();

        /// <summary>
        /// Записать в журнал информацию о том, что была запущена экспедиция
        /// </summary>
        void LogExpeditionStart(uint expeditionId);

        /// <summary>
        /// Записать в журнал информацию о том, что была завершена экспедиция за счет внутриигровых средств.
        /// </summary>
        void LogExpeditionImmediate(uint expeditionId, int oil);

        /// <summary>
        /// Записать в журнал информацию о том, что была завершена экспедиция за счет ускорения с выбрасыванием карт
        /// </summary>
        void LogExpeditionBoost(uint expeditionId, uint discardTime);

        /// <summary>
        /// Записать в журнал информацию о том, что была завершена экспедиция и получена награда, выбранная из набора карт
        /// </summary>
        void LogTakeExpeditionReward(uint expeditionId);

        /// <summary>
        /// Записать в журнал информацию о том, что была показана инфорация о экспедиции
        /// </summary>
        void LogShowExpeditionInfo(uint expeditionId);

        /// <summary>
        /// Записать в журнал информацию о том, что была закрыта информация об экспедиции
        /// </summary>
        void LogCloseExpeditionInfo(uint expeditionId);

        /// <summary>
        /// Записать в журнал информацию о том, что была показана информация о получении награды
        /// </summary>
        void LogShowTakeCards(uint expeditionId, RewardCard[] rewards);

        /// <summary>
        /// Записать в журнал информацию о том, что была закрыта информация о получении награды
        /// </summary>
        void LogCloseTakeCards(uint expeditionId);

        /// <summary>
        /// Записать в журнал информацию о том, что произошла отсылка в магазин
        /// </summary>
        void LogShowScreenShop();
        /// <summary>
        /// Записать в журнал информацию о том, что произошло закрытие магазина
        /// </summary>
        void LogCloseScreenShop();
        /// <summary>
        /// Takes a call-place string like SetCallPlace; the interface does not say whether it adds
        /// to or replaces an earlier place, so keep the two calls distinct when changing callers.
        /// </summary>
        void AddCallPlace(string callPlace);

        /// <summary>
        /// Записать в журнал информацию о том, что был открыт единичный магазин
        /// </summary>
        void LogShopSingleShow(string type);
        /// <summary>
        /// Записать в журнал информацию о том, что закрылся единичный магазин
        /// </summary>
        void LogShopSingleClose(string type);
        /// <summary>
        /// Записать в журнал информацию о том, что открылась информация о покупке
        /// </summary>
        void LogPurchaseInfoShow(string type);
        /// <summary>
        /// Записать в журнал информацию о том, что покупка закрылась
        /// </summary>
        void LogPurchaseInfoClose(string type);
        /// <summary>
        /// Записать в журнал информацию о том, что покупка проведена
        /// </summary>
        void LogPurchaseDone(string type, ProductId productId);

        /// <summary>
        /// Записать в журнал информацию о том, что была открыта лояльность
        /// </summary>
        void LogLoyaltyShow();
        /// <summary>
        /// Записать в журнал информацию о том, что была закрыта лояльность
        /// </summary>
        void LogLoyaltyClose();
        /// <summary>
        /// Записать в журнал информацию о том, что была взята награда лояльности
        /// </summary>
        void LogLoyaltyTakeReward(LoyaltyReward reward);
        /// <summary>
        /// Записать в журнал информацию о том, что была запущена попытка из лояльности
        /// </summary>
        void LogLoyaltyStartTry(ushort number);

        /// <summary>
        /// Записать в журнал информацию о том, что была открыта страница рейтинга
        /// </summary>
        void LogRatingsShow();
        /// <summary>
        /// Записать в журнал информацию о том, что была закрыта страница рейтинга
        /// </summary>
        void LogRatingsClose();
        /// <summary>
        /// Записать в журнал информацию о том, что игрок посмотрел информацию о другом игроке
        /// </summary>
        void LogRatingsPlayerInfoShow(ulong playerId);
        /// <summary>
        /// Записать в журнал информацию о том, что закрыл информацию
        /// </summary>
        void LogRatingsPlayerInfoClose(ulong playerId);

        /// <summary>
        /// Записать в журнал информацию о том, что была открыта страница настроек
        /// </summary>
        void LogSettingsShow();
        /// <summary>
        /// Записать в журнал информацию о том, что была закрыта страница настроек
        /// </summary>
        void LogSettingsClose();
        /// <summary>
        /// Записать в журнал информацию о том, что была нажата кнопка GameCenter
        /// </summary>
        void LogSettingsGameCenter();
        /// <summary>
        /// Записать в журнал информацию о том, что была открыта страница изменения имени
        /// </summary>
        void LogSettingsNameShow();
        /// <summary>
        /// Записать в журнал информацию о том, что была закрыта страница изменения имени
        /// </summary>
        /// <param name="name">Новое имя</param>
        void LogSettingsNameClose(string name = "");
        /// <summary>
        /// Записать в журнал информацию о том, что был выбран язык
        /// </summary>
        void LogSettingsLanguage(string language);

        /// <summary>
        /// Записать в журнал информацию о том, что изменена громкость музыки
        /// </summary>
        void LogSettingsMusicVolume(float volume);
        /// <summary>
        /// Записать в журнал информацию о том, что изменена доступность музыки
        /// </summary>
        void LogSettingsMusicSwitch(bool available);
        /// <summary>
        /// Записать в журнал информацию о том, что изменена доступность звуковых эффектов
        /// </summary>
        void LogSettingsSoundEffectSwitch(bool available);
        /// <summary>
        /// Записать в журнал информацию о том, что изменена доступность эмоций в бою
        /// </summary>
        void LogSettingsEmojiSwitch(bool available);

        /// <summary>
        /// Записать в журнал информацию о том, что нажата Политика конфиденциальности
        /// </summary>
        void LogSettingsConfidentiality();
        /// <summary>
        /// Записать в журнал информацию о том, что нажата условия использования
        /// </summary>
        void LogSettingsTermsOfUse();

        /// <summary>
        /// Записать в журнал информацию о том, что было открыто меню ежедневных задач
        /// </summary>
        void LogDailyTaskShow(Dictionary<string, float> tasks, int icon);
        /// <summary>
        /// Записать в журнал информацию о том, что закрыто меню ежедневных задач
        /// </summary>
        void LogDailyTaskClose();

        /// <summary>
        /// Записать в журнал информацию о том, что было открыто новое уведомление о выполнении задачи
        /// </summary>
        void LogDailyTaskNotification(string task, float progressOld, float ProgressNew);
        /// <summary>
        /// Записать в журнал информацию о том, что было выполнена задачи
        /// </summary>
        void LogDailyTaskNotificationCompleted(string task);
        /// <summary>
        /// Записать в журнал информацию о том, что завершена задача
        /// </summary>
        void LogDailyTaskCompleted(string task);
        /// <summary>
        /// Записать в журнал информацию о том, что задача заменена
        /// </summary>
        void LogDailyTaskSwap(string task, float progress);
    }

    /// <summary>
    /// Direction argument of LogScrollIslandInPopup; values are implicit (Left 0, Right 1), so
    /// reordering swaps the logged values.
    /// </summary>
    public enum ScrollSide
    {
        Left,
        Right
    }

    /// <summary>
    /// Outcome argument of LogCombatEnded, with Nobody for a fight neither side won. Values are
    /// implicit (Player 0, Enemy 1, Nobody 2), so default(Winner) is Player.
    /// </summary>
    public enum Winner
    {
        Player,
        Enemy,
        Nobody
    }
}
