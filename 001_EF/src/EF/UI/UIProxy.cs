/*
 * Manages one layer of UI panels as a navigation stack. Panels are registered by setting name with
 * AddUI. When NavTo's panel is ready, it closes every panel stacked above an earlier entry for the
 * same panel, exits the current one and pushes the new one onto list. NavBack navigates to the
 * second-to-last entry, and Destroy removes a single panel. Frame and application callbacks are
 * forwarded to every panel in list. target is the panel being opened and curr is the one shown.
 */
using System;
using System.Collections.Generic;
using EF.Event;
using UnityEngine;

namespace EF.UI {
    public class UIProxy : ClassExtension {
        /// <summary>
        /// 所有盛放的UI
        /// </summary>
        private Dictionary<string, UIBase> dict;
        /// <summary>
        /// 正在显示的UI
        /// </summary>
        private UIBase target;

        public UIProxy() {
            dict = new Dictionary<string, UIBase>();
            list = new List<UIBase>();
        }

        /// <summary>
        /// 添加UI
        /// </summary>
        /// <param name="ui">UI实例</param>
        public void AddUI(UIBase ui) {
            // Duplicate names are ignored, so the first panel registered under a name stays.
            if (dict.ContainsKey(ui.setting.name)) return;
            dict.Add(ui.setting.name, ui);
        }

        /// <summary>
        /// 跳转到指定界面
        /// </summary>
        /// <param name="uiName">UI name</param>
        public void NavTo(string uiName) {
            Debug("UIProxy.NavTo() uiName " + uiName);
            if (!dict.ContainsKey(uiName)) {
                Error("UIProxy.NavTo() ui not found in dict ", uiName);
                return;
            }

            // If the previous target is still loading, its load is disposed and navigation
            // continues, even to the same name; otherwise a request for the panel already shown
            // returns early.
            if (target != null && target.isLoading) target.Dispose();
            else {
                if (curr != null && curr.setting.name == uiName) return;
            }

            target = dict[uiName];

            target.CreateUI(delegate() {
                //如果已经打开过该页面，则关闭之前打开的页面
                if (list.Contains(target)) {
                    // Example: with list [A, B, C], NavTo("A") destroys C and then B, leaving [A],
                    // and A becomes curr again.
                    int index = list.FindIndex(delegate(UIBase it) { return target.Equals(it); });
                    for (int i = list.Count - 1; i > index; i--) {
                        list[i].OnDestroy();
                        list.RemoveAt(i);
                    }
                }

                //退出当前显示的UI
                if (curr != null) curr.OnExit();

                curr = target;

                if (!list.Contains(curr)) {
                    list.Add(curr);
                }
            });
        }

        /// <summary>
        /// 回退到上一个导航UI
        /// </summary>
        public void NavBack() {
            // When one screen or none is open, going back closes everything.
            if (list.Count <= 1) {
                if (curr != null) curr.OnDestroy();
                curr = null;
                list.Clear();
                return;
            }

            // Example: with list [A, B, C], this calls NavTo("B"), and the stack trimming in NavTo
            // then destroys C.
            var index = list.Count - 2;
            var ui = list[index];

            NavTo(ui.setting.name);
        }

        /// <summary>
        /// 销毁UI
        /// </summary>
        /// <param name="uiName"></param>
        public void Destroy(string uiName) {
            // This lookup ignores letter case, unlike NavTo and AddUI, which match names exactly.
            var ui = list.Find(delegate(UIBase it) { return uiName.Equals(it.setting.name, StringComparison.OrdinalIgnoreCase); });
            if (ui == null) {
                Debug("UIProxy.Destroy() ui not found uiName ", uiName);
            } else {
                ui.OnDestroy();
                list.Remove(ui);
                // Removing the current panel makes the new top of list current, or null when the
                // list is empty.
                if (curr == ui) curr = list.Count > 0 ? list[list.Count - 1] : null;

                // The order is recomputed only when the new current panel is not loading, because
                // a loading panel has no GameObject to sort yet.
                if (curr != null && !curr.isLoading) {
                    curr.SetSortingOrder();
                }
            }
        }

        public void FixedUpdate() {
            for (int i = 0; i < list.Count; i++) {
                list[i].FixedUpdate();
            }
        }

        public void Update() {
            for (int i = 0; i < list.Count; i++) {
                list[i].Update();
            }

            // Esc is checked once per frame, after all panels have updated.
            OnKeyboardEsc();
        }

        public void LateUpdate() {
            for (int i = 0; i < list.Count; i++) {
                list[i].LateUpdate();
            }
        }

        public void OnGUI() {
            for (int i = 0; i < list.Count; i++) {
                list[i].OnGUI();
            }
        }

        public void OnApplicationPause(bool pause) {
            for (int i = 0; i < list.Count; i++) {
                list[i].OnApplicationPause(pause);
            }
        }

        public void OnApplicationQuit() {
            for (int i = 0; i < list.Count; i++) {
                list[i].OnApplicationQuit();
            }
        }

        /// <summary>
        /// 检查是否按下Esc或回退键
        /// </summary>
        public void OnKeyboardEsc() {
            // Every panel in list receives the key press, not only the current one.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                for (int i = 0; i < list.Count; i++) {
                    list[i].OnKeyboardEsc();
                }
            }
        }

        ///  销毁Proxy时候回调
        public void Dispose() {
            // A panel that is still loading may not be in list yet, so it is disposed separately.
            if (target != null && target.isLoading) target.Dispose();
            // Panels are disposed from top to bottom. Dispose skips OnDisable and RemoveListenter,
            // which OnDestroy would call.
            for (int i = list.Count - 1; i >= 0; i--) {
                list[i].Dispose();
            }
            list.Clear();
            dict.Clear();
        }
        /// <summary>
        /// 当前窗口
        /// </summary>
        public UIBase curr;
        /// <summary>
        /// 已打开的窗口
        /// </summary>
        public List<UIBase> list;
    }
}
