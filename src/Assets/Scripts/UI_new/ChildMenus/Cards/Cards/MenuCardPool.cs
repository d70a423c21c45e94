/*
 * Keeps released menu card controllers for reuse and matches them to a request by the exact
 * CardData instance each card was built for. GetObject first takes a matching live card out of the
 * list and reactivates it through the factory. Only when no card matches does the factory build a
 * new one, which raises InstanceCount. ReleaseObject disconnects a card and puts it back in the
 * list. ClearPool destroys the pooled cards' game objects and empties the list, while
 * DeactivatePooledObjects only deactivates them and leaves them pooled.
 */
using System.Collections.Generic;
using Assets.Scripts.Cards;
using UnityEngine;

namespace Assets.Scripts.UI_new.ChildMenus.Cards.Cards
{
    /// <summary>
    /// Пул объектов карточек меню
    /// </summary>
    public class MenuCardPool
    {
        private List<MenuCardControllerFlat> _pool;

        private MenuCardFactory _creator;

        /// <summary>
        /// Raised by each CreateObject and lowered when RemoveObject drops a destroyed entry;
        /// reusing or releasing a card leaves it unchanged.
        /// </summary>
        private int _instanceCount;

        public MenuCardPool(MenuCardFactory creator)
        {
            _creator = creator;
            // 150 is only the starting capacity; the list grows past it if more cards are
            // released.
            _pool = new List<MenuCardControllerFlat>(150);
            _instanceCount = 0;
        }

        public int Size
        {
            get { return _pool.Count; }
        }

        public int InstanceCount
        {
            get { return _instanceCount; }
        }

        /// <summary>
        /// parent is passed on only when a new card has to be created; a reused card is reactivated
        /// with the new battle-deck flag and count only.
        /// </summary>
        public MenuCardControllerFlat GetObject(RectTransform parent, CardData cardData, bool inBattleDeck, byte cardsCount)
        {
            MenuCardControllerFlat menuCard = RemoveObject(cardData);
            if (object.ReferenceEquals(menuCard, null))
            {
                menuCard = CreateObject(parent, cardData, inBattleDeck, cardsCount);
            }
            else
            {
                _creator.ReactivateMenuCardControllerFlat(menuCard, inBattleDeck, cardsCount);
            }
            return menuCard;
        }

        public void ReleaseObject(MenuCardControllerFlat menuCard)
        {
            // A null card is logged as an error and is not added to the pool.
            if (object.ReferenceEquals(menuCard, null))
            {
                Debug.LogError("Can not release menu card: card is null");
                return;
            }
            menuCard.DisconnectAll();
            _pool.Add(menuCard);
        }

        /// <summary>
        /// Takes the first matching card out of the list. An entry that Unity reports as null
        /// (destroyed) is dropped, InstanceCount is lowered, and the search repeats on the shorter
        /// list. Returns null when nothing matches or the list runs out.
        /// </summary>
        private MenuCardControllerFlat RemoveObject(CardData cardData)
        {
            while (_pool.Count > 0)
            {
                int index = FindObjectByCardData(cardData);
                if (index == -1)
                {
                    return null;
                }
                MenuCardControllerFlat menuCard = _pool[index];
                _pool.RemoveAt(index);
                if (!(menuCard == null))
                {
                    return menuCard;
                }
                _instanceCount--;
            }
            return null;
        }

        /// <summary>
        /// Matches by reference, so a card built for a different CardData object with the same
        /// contents is not reused. Entries Unity reports as destroyed are skipped, and -1 means no
        /// match.
        /// </summary>
        private int FindObjectByCardData(CardData cardData)
        {
            for (int index = 0; index < _pool.Count; index++)
            {
                MenuCardControllerFlat menuCardControllerFlat = _pool[index];
                if (menuCardControllerFlat != null && object.ReferenceEquals(menuCardControllerFlat.CardData, cardData))
                {
                    return index;
                }
            }
            return -1;
        }

        private MenuCardControllerFlat CreateObject(RectTransform parent, CardData cardData, bool inBattleDeck, byte cardsCount)
        {
            MenuCardControllerFlat menuCard = _creator.CreateMenuCardControllerFlat(parent, cardData, inBattleDeck, cardsCount);
            _instanceCount++;
            return menuCard;
        }

        public void ClearPool()
        {
            lock (_pool)
            {
                for (int index = 0; index < _pool.Count; index++)
                {
                    MenuCardControllerFlat menuCardControllerFlat = _pool[index];
                    if (menuCardControllerFlat != null)
                    {
                        // DestroyImmediate removes each object at once rather than at the end of
                        // the frame; entries that are already destroyed are skipped.
                        UnityEngine.Object.DestroyImmediate(menuCardControllerFlat.gameObject);
                    }
                }

                _pool.Clear();
            }
        }

        public void DeactivatePooledObjects()
        {
            lock (_pool)
            {
                for (int i = 0; i < _pool.Count; i++)
                {
                    MenuCardControllerFlat menuCardControllerFlat = _pool[i];
                    if (menuCardControllerFlat != null)
                    {
                        // Cards stay in the list after Deactivate, so GetObject can still hand
                        // them out later.
                        menuCardControllerFlat.Deactivate();
                    }
                }
            }
        }
    }
}
