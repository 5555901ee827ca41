/*
 * Holds the title and body of an announcement for data-bound UI. Awake publishes the last-awoken
 * instance through the static Instance and registers it as the binding source
 * "AnnouncementViewModel". Load then pushes both strings to the bound views.
 */
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
#pragma warning disable CS0649

namespace Components.IPL.Scripts
{
    public class AnnouncementViewModel : BindableMonoBehaviour
    {
        public static AnnouncementViewModel Instance;

        public string Title
        {
            get { return _title; }
            // SetProperty stores the value and raises the change notification that bound views
            // listen for.
            set { SetProperty(ref _title, value); }
        }

        public string Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }

        private string _title;
        private string _content;

        private void Awake()
        {
            Instance = this;
            BindingHelper.AddSource("AnnouncementViewModel", this);
        }
        
        /// <summary>
        /// Sets Title before Content, so each raises its own change notification.
        /// </summary>
        public void Load(string title, string content)
        {
            Title = title;
            Content = content;
        }
    }
}
