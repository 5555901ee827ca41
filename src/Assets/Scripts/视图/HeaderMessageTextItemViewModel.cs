/*
 * Wraps one floating battle message as a byte-keyed dictionary for its bound text view;
 * BattleItemViewModel fills keys 1 to 3 with text, style and color. OnAnimationFinished is a plain
 * delegate set by the owner, which uses it to remove the item from its list.
 */
using System;
using System.Collections.Generic;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine.UI;

namespace Assets.Scripts.视图
{
    public class HeaderMessageTextItemViewModel : BindableObject
    {
        public BattleTextBinder MyBinder { get;  set; }
        public Action<HeaderMessageTextItemViewModel> OnAnimationFinished;

        public HeaderMessageTextItemViewModel(Dictionary<byte, object> dic)
        {
            Message = dic;
        }

        private Dictionary<byte, object> _message;

        public Dictionary<byte, object> Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public HeaderMessageTextItemViewModel ViewModel => this;

        private Text _text;

        public Text Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }
    }
}
