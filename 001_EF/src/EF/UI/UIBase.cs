/*
 * Base class for a UI panel whose prefab is loaded by name through GOLoader and instantiated on
 * first display. CreateUI either starts that load or, when an instance already exists, runs the
 * callback and re-enables it. After a load it hides the instance, runs the callback, sets the
 * sorting order and calls Awake, which enables the panel and runs Start and AddListenter once.
 * OnDestroy hides the panel, removes listeners and disposes both the instance and its GOLoader
 * load. Panels compare equal by setting name.
 */
using System;
using EF.Event;
using EF.Loader;
using UnityEngine;

namespace EF.UI {
    public abstract class UIBase : ClassExtension, IEquatable<UIBase> {
        /// <summary>
        /// 面板实例
        /// </summary>
        public GameObject gameObject;
        /// <summary>
        /// 设置
        /// </summary>
        public UISetting setting;
        /// <summary>
        /// 父级管理器
        /// </summary>
        public UIProxy proxy;
        /// <summary>
        /// 是否加载中
        /// </summary>
        public bool isLoading;
        /// <summary>
        /// Keeps Start and AddListenter from running again; CreateUI resets it for each new
        /// instance.
        /// </summary>
        private bool isStarted;
        /// <summary>
        /// GUID of the prefab load, passed to GOLoader.Dispose when the panel is disposed.
        /// </summary>
        private string guid = string.Empty;

        public UIBase(UIProxy proxy, UISetting setting) {
            this.proxy = proxy;
            this.setting = setting;
        }

        /// <summary>
        /// 窗口的Transform引用
        /// </summary>
        public Transform transform {
            get {
                if (gameObject == null)
                    return null;
                return gameObject.transform;
            }
        }

        /// <summary>
        /// 窗口是否可用
        /// </summary>
        public bool isEnable {
            get {
                return gameObject != null && gameObject.activeInHierarchy;
            }
        }

        public virtual void CreateUI(Callback call) {
            if (gameObject == null) {
                isLoading = true;

                // Prefabs are addressed as the setting name plus ".ab", so "Login" loads
                // "Login.ab", and the Resources branch of GOLoader trims that back to "Login".
                var path = setting.name + ".ab";
                Callback<UnityEngine.Object> onSuccessed = delegate(UnityEngine.Object obj) {
                    var go = GameObject.Instantiate(obj) as GameObject;

                    isLoading = false;
                    gameObject = go;

                    // The instance stays inactive until Awake calls OnEnable, so it is not shown
                    // before its sorting order is set.
                    gameObject.SetActive(false);
                    isStarted = false;

                    // The callback runs before SetSortingOrder, so a proxy that files the panel in
                    // its list does so before the order is computed; the panel itself is still
                    // inactive then and is not counted.
                    if (call != null) {
                        call();
                        call = null;
                    }

                    //设置正确的SortingOrder
                    SetSortingOrder();
                    Awake();
                };
                Callback onFailed = delegate() {
                    Error("Load UIPrefab Failed ", path);
                }; 

                
                guid = GOLoader.Instance.LoadAsync(path, onSuccessed, onFailed);
            } else {
                if (call != null) {
                    call();
                    call = null;
                }
                OnEnable();
            }
        }

        internal void SetSortingOrder() {
            //找出上一个使用可用状态的窗口，为当前窗口设置正确的SortingOrder
            var index = 0;
            // Counts panels in the proxy list that are active in the hierarchy; with two visible
            // panels, the index passed on is 2.
            for (int i = 0; i < proxy.list.Count; i++) {
                if (proxy.list[i].isEnable)
                    index++;
            }
            SetSortingOrder(index);
        }

        public virtual void SetSortingOrder(int index) {

        }

        /// <summary>
        /// 创建
        /// </summary>
        public virtual void Awake() {
            OnEnable();

            if (!isStarted) {
                isStarted = true;

                Start();
                AddListenter();
            }
        }

        /// <summary>
        /// 添加事件监听
        /// </summary>
        public virtual void AddListenter() {
        }

        /// <summary>
        /// 移除事件监听
        /// </summary>
        public virtual void RemoveListenter() {
        }

        /// <summary>
        /// 每次启用界面的回调
        /// </summary>
        public virtual void OnEnable() {
            // Assumes gameObject exists; it is called from Awake after instantiation and from
            // CreateUI when an instance is already there.
            gameObject.SetActive(true);
        }

        public virtual void Start() {

        }

        public virtual void FixedUpdate() {

        }

        public virtual void Update() {

        }

        public virtual void LateUpdate() {

        }

        public virtual void OnGUI() {

        }

        public virtual void OnApplicationPause(bool pause) {

        }

        public virtual void OnDisable() {
            if (gameObject != null) {
                gameObject.SetActive(false);
            }
        }

        public virtual void OnDestroy() {
            // The panel is hidden and its listeners are removed before Dispose destroys the
            // GameObject.
            OnDisable();
            RemoveListenter();

            Dispose();
        }

        public virtual void OnApplicationQuit() {

        }

        //退出UI
        public virtual void OnExit() {

        }

        public virtual void OnKeyboardEsc() {

        }

        /// <summary>
        /// 销毁时回调
        /// </summary>
        public virtual void OnDispose() {

        }

        internal void Dispose() {
            OnDispose();

            if (gameObject != null) {
                GameObject.Destroy(gameObject);
                gameObject = null;
            }

            // Runs even when the load never finished, which is how UIProxy drops a panel that is
            // still loading. A panel that never started loading has an empty GUID, and
            // GOLoader.Dispose logs it as not found.
            GOLoader.Instance.Dispose(guid);
        }

        public bool Equals(UIBase other) {
            if (other == null) return false;
            // Only the setting name is compared; UIProxy relies on this through List.Contains and
            // FindIndex.
            return setting.name.Equals(other.setting.name);
        }
    }
}
