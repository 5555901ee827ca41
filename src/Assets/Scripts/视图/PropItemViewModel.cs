/*
 * Holds the bindable state for one prop entry: icon sprite name, amount and a click command. These
 * three go through SetProperty. Id and Meta are plain fields set from outside, and nothing here
 * fills them.
 */
using MongoDB.Bson;
using Peppermint.DataBinding;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;

namespace Assets.Scripts.视图
{
    public class PropItemViewModel : BindableObject
    {
        public ObjectId Id;

        public PropObject Meta;
        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
        private int _amount;

        public int Amount
        {
            get { return _amount; }
            set { SetProperty(ref _amount, value); }
        }

        
    }
}
