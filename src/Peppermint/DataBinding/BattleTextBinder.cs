/*
 * Shows a battle message on a UI Text and animates it. Start caches the Text and registers two
 * bindings, so the data context can push a view model and a message dictionary. Each message sets
 * the text and colour, then runs a DOTween sequence chosen by the message style. When the sequence
 * ends, the text is hidden and cleared, and the view model's OnAnimationFinished callback receives
 * the view model. OnDestroy removes the bindings and kills the sequence.
 */
using System.Collections.Generic;
using Assets.Scripts.视图;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Peppermint.DataBinding
{
    [Binder]
    [RequireComponent(typeof(Text))]
    [AddComponentMenu("Peppermint/Data Binding/Binder/UI/Battle Text Binder")]
    public class BattleTextBinder : MonoBehaviour
    {
        [HideInInspector]
        public Text Text;

        private IDataContext dataContext;
        private List<IBinding> bindingList;

        private HeaderMessageTextItemViewModel _viewModel;
        /// <summary>
        /// Holds the sequence for the latest message so OnDestroy can kill it.
        /// </summary>
        private Sequence mySequence;

        public HeaderMessageTextItemViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // A null from the binding is ignored, keeping the earlier view model; otherwise
                // the view model gets a back-reference to this binder.
                if (value == null)
                {
                    return;
                }

                _viewModel = value;
                _viewModel.MyBinder = this;
            }
        }

        void Start()
        {
            Text = GetComponent<Text>();
            // Bindings are created only after Text is found, so the Message setter always has a
            // Text to write to.
            if (Text == null)
            {
                Debug.LogError("Require Text Component", gameObject);
                return;
            }

            CreateBinding();
        }

        private void OnDestroy()
        {
            BindingUtility.RemoveBinding(bindingList, dataContext);
            mySequence?.Kill();
        }

        private void CreateBinding()
        {
            bindingList = new List<IBinding>();

            var binding1 = new Binding("ViewModel", this, "ViewModel");
            var binding = new Binding("Message", this, "Message");
            bindingList.Add(binding1);
            bindingList.Add(binding);

            BindingUtility.AddBinding(bindingList, transform, out dataContext);
        }

        public Dictionary<byte, object> Message
        {
            set
            {
                SetText(value);
            }
        }

        private void SetText(Dictionary<byte, object> dic)
        {
            Color color;
            // Reads the text, style and colour from the dictionary under byte keys 1, 2 and 3.
            GameUtils.TryReadDic(dic, (byte)1, out string str);
            GameUtils.TryReadDic(dic, (byte)2, out ClientMessageStyle clientMessageStyle);
            GameUtils.TryReadDic(dic, (byte)3, out color);

            Text.text = str;

            // Alpha is forced to 1 whatever the supplied colour holds, so the message starts fully
            // visible and the fade style runs from 1 down to 0.5.
            color.a = 1f;
            Text.color = color;
            
            mySequence = DOTween.Sequence();
            // Both scale styles take 0.6 seconds in two 0.3 second steps; for example,
            // ClientMessageStyle.重度缩放 grows to 3.5 and then settles at 2.5. Any other style fades
            // alpha to 0.5 over 3 seconds.
            if (clientMessageStyle == ClientMessageStyle.重度缩放)
            {
                mySequence.Append(Text.transform.DOScale(new Vector3(3.5f,3.5f,3.5f), 0.3f));
                mySequence.Append(Text.transform.DOScale(new Vector3(2.5f,2.5f,2.5f), 0.3f));
            }
            else if (clientMessageStyle == ClientMessageStyle.轻度缩放)
            {
                mySequence.Append(Text.transform.DOScale(new Vector3(2.5f,2.5f,2.5f), 0.3f));
                mySequence.Append(Text.transform.DOScale(new Vector3(2f,2f,2f), 0.3f));
            }
            else
            {
                mySequence.Append(Text.DOFade(0.5f, 3f));
            }

            // The closure reuses the local colour with alpha 0, so the text is made invisible as
            // well as empty before the view model is notified.
            mySequence.onComplete += () =>
            {
                color.a = 0f;
                Text.color = color;
                Text.text = "";
                ViewModel.OnAnimationFinished?.Invoke(ViewModel);
            };
        }
    }
}
