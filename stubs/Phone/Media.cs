// Stand-in for the phone SDK's System.Windows.Media: brushes, bitmap sources (only their addresses: the
// device shows no pixels) and storyboards, which apply their end values at once.
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace System.Windows.Media
{
    public enum Stretch { Fill }
    public class Brush : DependencyObject { }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; }
        public override string ToString() { return UriSource == null ? "" : UriSource.OriginalString; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) { return new KeyTime { TimeSpan = timeSpan }; }
    }

    public abstract class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal string TargetProperty;
        public Duration Duration { get; set; }
        public event EventHandler Completed;
        internal abstract object EndValue { get; }
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        internal override object EndValue { get { return To; } }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public List<ObjectKeyFrame> KeyFrames { get; } = new List<ObjectKeyFrame>();
        internal override object EndValue
        {
            get { return KeyFrames.Count == 0 ? null : KeyFrames.OrderBy(f => f.KeyTime.TimeSpan).Last().Value; }
        }
    }

    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        internal override object EndValue { get { return null; } }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
        /// <summary>
        /// In this stub the path must be a plain property name on the target's type, because Begin
        /// looks it up by reflection. The SDK also resolves paths such as (UIElement.Opacity) and
        /// nested paths.
        /// </summary>
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { timeline.TargetProperty = path.Path; }

        // Each animation's end value is set on its target now; Completed follows on the UI thread.
        public void Begin()
        {
            foreach (Timeline t in Children)
            {
                if (t.Target != null && t.TargetProperty != null && t.EndValue != null)
                    t.Target.GetType().GetProperty(t.TargetProperty).SetValue(t.Target, t.EndValue);
                Device.Post(t.RaiseCompleted);
            }
            Device.Post(RaiseCompleted);
        }
    }
}
