using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

using NC.Save;

namespace NC.UI
{
    /// <summary>
    /// Shows the money in the bank, counting up or down when money is earned or spent.
    /// </summary>
    public class WalletPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _money_text;
        [SerializeField] private float _count_duration = 1f;

        public static WalletPanel instance { get; private set; }

        private float _shown;
        private Tween _count;

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            SetSaveValue(false);
        }

        /// <summary>
        /// Callers change the save first, so the count runs from the balance before that change
        /// to the balance now. A call made during a count restarts it: the gas pump passes the
        /// total spent since its last count ended.
        /// </summary>
        public void AddToWallet(float amount, Action callback = null)
        {
            float to = SaveManager.IsLoaded ? SaveManager.instance.current_save.money : _shown + amount;
            CountTo(to - amount, to, callback);
        }

        /// <summary>
        /// Shows the save's balance, counting to it or at once; a count running already ends there.
        /// </summary>
        public void SetSaveValue(bool animate)
        {
            if (!SaveManager.IsLoaded || _count != null)
            {
                return;
            }
            float money = SaveManager.instance.current_save.money;
            if (animate)
            {
                CountTo(_shown, money, null);
            }
            else
            {
                Show(money);
            }
        }

        void CountTo(float from, float to, Action callback)
        {
            if (_count != null)
            {
                _count.Kill();
            }
            Show(from);
            _count = DOTween.To(() => _shown, x => Show(Mathf.Round(x)), to, _count_duration).OnComplete(() =>
            {
                _count = null;
                Show(to);
                if (callback != null)
                {
                    callback();
                }
            });
        }

        void Show(float value)
        {
            _shown = value;
            _money_text.text = string.Format("{0:0.##} €", value);
        }
    }
}
