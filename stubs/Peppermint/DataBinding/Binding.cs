// Stand-in for Peppermint DataBinding's IBinding and Binding (data-binding stand-in).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Peppermint.DataBinding
{
    public interface IBinding
    {
        bool IsBound { get; }

        object Source { get; }

        void Bind(object source);

        void Unbind();

        void UpdateTarget();
    }

    /// <summary>
    /// One-way binding: copies the value at sourcePath (from the bound source) onto the target's
    /// property or field named targetPath, and again whenever any object along the path raises
    /// PropertyChanged for the member read from it or CollectionChanged. While the path runs
    /// through null or a missing index the target keeps its value.
    /// </summary>
    public class Binding : IBinding
    {
        private readonly PropertyPath _sourcePath;
        private readonly List<Action> _unsubscribe = new List<Action>();
        private MemberInfo _targetMember;
        private bool _failed;

        public Binding(string sourcePath, object target, string targetPath)
        {
            _sourcePath = PropertyPath.Parse(sourcePath);
            Target = target ?? throw new ArgumentNullException(nameof(target));
            TargetPath = targetPath;
        }

        public string SourcePath
        {
            get { return _sourcePath.Path; }
        }

        public object Target { get; }

        public string TargetPath { get; }

        public object Source { get; private set; }

        public bool IsBound { get; private set; }

        public void Bind(object source)
        {
            if (IsBound)
            {
                Unbind();
            }

            if (source == null)
            {
                return;
            }

            _targetMember = PropertyPath.FindMember(Target.GetType(), TargetPath);
            if (_targetMember == null)
            {
                Debug.LogErrorFormat("Binding: target {0} has no public member \"{1}\"", Target.GetType().FullName, TargetPath);
                return;
            }

            Source = source;
            IsBound = true;
            _failed = false;
            Refresh();
        }

        public void Unbind()
        {
            Unsubscribe();
            Source = null;
            IsBound = false;
        }

        /// <summary>
        /// Copies the current source value onto the target if the path can be followed.
        /// </summary>
        public void UpdateTarget()
        {
            if (!IsBound || _failed)
            {
                return;
            }

            object value;
            try
            {
                if (!_sourcePath.TryResolve(Source, out value))
                {
                    return;
                }
                value = BindingUtility.ConvertValue(value, PropertyPath.MemberType(_targetMember));
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                Fail(e.Message);
                return;
            }

            PropertyPath.SetMemberValue(Target, _targetMember, value);
        }

        private void Refresh()
        {
            Unsubscribe();
            Subscribe();
            UpdateTarget();
        }

        private void OnSourceChanged()
        {
            if (IsBound)
            {
                Refresh();
            }
        }

        // Watches every object reached along the path, stopping where the path breaks.
        private void Subscribe()
        {
            object current = Source;
            try
            {
                foreach (var step in _sourcePath.Steps)
                {
                    if (current == null)
                    {
                        return;
                    }
                    Watch(current, step);
                    if (!PropertyPath.TryGetStep(current, step, out current))
                    {
                        return;
                    }
                }
            }
            catch (ArgumentException e)
            {
                Fail(e.Message);
            }
        }

        private void Watch(object holder, PropertyPath.Step step)
        {
            if (!step.IsIndex && holder is INotifyPropertyChanged npc)
            {
                var member = step.Text;
                Action<object, string> onProperty = (sender, name) =>
                {
                    if (string.IsNullOrEmpty(name) || name == member)
                    {
                        OnSourceChanged();
                    }
                };
                npc.PropertyChanged += onProperty;
                _unsubscribe.Add(() => npc.PropertyChanged -= onProperty);
            }

            if (holder is INotifyCollectionChanged ncc)
            {
                Action<object, NotifyCollectionChangedEventArgs> onCollection = (sender, args) => OnSourceChanged();
                ncc.CollectionChanged += onCollection;
                _unsubscribe.Add(() => ncc.CollectionChanged -= onCollection);
            }
        }

        private void Unsubscribe()
        {
            foreach (var action in _unsubscribe)
            {
                action();
            }
            _unsubscribe.Clear();
        }

        private void Fail(string message)
        {
            if (_failed)
            {
                return;
            }
            _failed = true;
            Debug.LogErrorFormat("Binding \"{0}\" -> {1}.{2}: {3}", SourcePath, Target.GetType().Name, TargetPath, message);
        }
    }
}
