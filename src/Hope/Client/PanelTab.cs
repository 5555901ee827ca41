/*
 * Implements a tab panel in which each Page pairs a name and a button with the GameObjects it
 * shows. Start wires each page button whose parent is this object, then opens the first page.
 * GoPage hides every page's items and re-enables every button, then shows the chosen page's items,
 * disables its button, sets the title and raises OnPageChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Hope.Client
{
    public class PanelTab : MonoBehaviour
    {
        /// <summary>
        /// 把UI的子项放进这个列表里面，对应到页签的标签上
        /// </summary>
        public List<Page> Pages;
        public Text TitleText;

        [Serializable]
        public class Page
        {
            public string PageName;
            public Button Btn;
            public List<GameObject> ItemList;
        }

        /// <summary>
        /// 缓存页签的按钮字典
        /// </summary>
        private readonly Dictionary<Button, Page> _buttonPageDic = new Dictionary<Button, Page>();

        // Use this for initialization
        void Start()
        {
            foreach (var page in Pages)
            {
                // Only buttons that are direct children of this GameObject get a listener, and a
                // button listed under several pages is wired to the first one only.
                if (page.Btn != null && ((page.Btn).transform.parent).gameObject == this.gameObject)
                    if (!_buttonPageDic.ContainsKey(page.Btn))
                    {
                        _buttonPageDic.Add(page.Btn, page);
                        // Each foreach iteration has its own page variable, so each button opens
                        // the page it belongs to.
                        page.Btn.onClick.AddListener(() => { GoPage(page.PageName); });
                    }
            }
            // With an empty Pages list nothing is shown.
            if (Pages.Count > 0) GoPage(Pages[0].PageName);
        }

        public void OpenPageByName(string pageName)
        {
            GoPage(pageName);
        }

        public Page CurrentPage;
        public Action<PanelTab.Page> OnPageChanged;
        /// <summary>
        /// Matches the first page with this name. A name matching none sets CurrentPage to null,
        /// and the title update then throws NullReferenceException.
        /// </summary>
        void GoPage(string pageName)
        {
            var curpage = Pages.FirstOrDefault(p=>p.PageName == pageName);
            CurrentPage = curpage;
            TitleText.text = (curpage).PageName;
            foreach (var page in Pages)
            {
                if (page.Btn != null)
                {
                    page.Btn.interactable = true;
                }

                // Null items are skipped when hiding and logged when showing.
                foreach (var obj in page.ItemList.Where(obj => obj != null))
                {
                    obj.SetActive(false);
                }
            }
            if (curpage.Btn != null)
            {
                curpage.Btn.interactable = false;
            }

            foreach (var obj in curpage.ItemList)
            {
                if (obj!=null)
                {
                    obj.SetActive(true);
                }
                else
                {
                    GameLog.Info("page content is null {0}", curpage.PageName);
                }
            }
            OnPageChanged?.Invoke(this.CurrentPage);
        }

    }
}
