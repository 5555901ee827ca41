/*
 * Holds the display text for one gain entry. The constructor takes the label from the meta's
 * DisplayName and formats the value with meta.ToPanelString(v), so meta must not be null.
 * ProgressBar and Perfect are left at their defaults for the caller to set. Every property goes
 * through SetProperty.
 */
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

namespace Assets.Scripts.视图
{
    public class GainItemViewModel : BindableObject
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public GainItemViewModel(GainObject meta, int v)
        {
            Name = meta.DisplayName;
            GainValue = meta.ToPanelString(v);
        }

        private string _gainValue;
        private float _progressBar;
        private bool _perfect;

        public string GainValue
        {
            get { return _gainValue; }
            set { SetProperty(ref _gainValue, value); }
        }
        public float ProgressBar
        {
            get { return _progressBar; }
            set { SetProperty(ref _progressBar, value); }
        }
        public bool Perfect
        {
            get { return _perfect; }
            set { SetProperty(ref _perfect, value); }
        }
    }
}
