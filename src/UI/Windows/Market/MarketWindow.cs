/*
 * Opens the market after filling its chest slots with the chests the palace level allows.
 */
using LastHero.Network.Data;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Windows.Market
{
    public class MarketWindow : BaseWindow {

        [SerializeField] ScrollRect _scroll;

        private static MarketWindow _instance;
        public static MarketWindow Instance {
            get {
                return _instance;
            }
        }

        List<MarketChest> _chests = new List<MarketChest>();

        protected override void Awake ()
        {
            base.Awake();
            _instance = this;
            // Collects slots including inactive ones and orders them by ascending Id.
            _chests = GetComponentsInChildren<MarketChest>(true).OrderBy(c => c.Id).ToList();
            _scroll.horizontalNormalizedPosition = 0;
        }

        public void Show () {
            SetupChests();
            ShowWindow(false);
        }

        private void SetupChests () {
            var level = Palace.GetPalace().level;
            // Keeps chests with a positive price and a level no higher than the palace level, then
            // sorts them by level and then price, both descending.
            var chests = UniformItemDatabase.GetChests().Where(c => c.Price.amount > 0 && c.Level <= level).ToList();
            chests.Sort((ChestItem l, ChestItem r) => {
                var result = r.Level.CompareTo(l.Level);
                if (result == 0) {
                    result = r.Price.amount.CompareTo(l.Price.amount);
                }
                return result;
            });

            int j = 0;
            // Fills from the highest-Id slot down. With slots of Id 1 to 3 and two chests, A at
            // level 3 and B at level 1, slot 3 gets A, slot 2 gets B and slot 1 keeps its earlier
            // setup. Chests beyond the slot count are dropped.
            for (int i = _chests.Count -1 ; i >= 0; i--)
            {
                if (j > chests.Count - 1)
                    break;
                _chests[i].Setup(chests[j]);
                j++;
            }

        }

        public void Close()
        {
            CloseWindow(false);
        }
    }
}
