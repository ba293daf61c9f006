/*
 * Helpers for the pages: text clean-up, the search panel's animations, reading the settings, and
 * Quit, which ends the app by an exception that nothing catches.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace CloudTaobao.Util
{
    public static class Utils
    {
        // 去掉搜索结果标题中关键字两边的高亮标记
        public static string filterSpanString(string str)
        {
            return str.Replace("<span class=H>", "").Replace("</span>", "");
        }

        public static string removeEmptyLines(string str)
        {
            return string.Join("\n", str.Split(new char[] { '\r', '\n' }).Where(line => line.Trim() != "").ToArray());
        }

        public static DoubleAnimation getTransparentAnimation(double from, double to, double seconds, UIElement target)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = from;
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromSeconds(seconds));
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            return animation;
        }

        /// <summary>
        /// The phone has no ThicknessAnimation: the margin moves in a few discrete steps, the last
        /// one at the end of the duration with the value to.
        /// </summary>
        public static ObjectAnimationUsingKeyFrames getMarginChangeAnimation(Thickness from, Thickness to, Duration duration, FrameworkElement target)
        {
            const int steps = 5;
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            for (int i = 0; i <= steps; i++)
            {
                double k = (double)i / steps;
                DiscreteObjectKeyFrame frame = new DiscreteObjectKeyFrame();
                frame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromTicks(duration.TimeSpan.Ticks * i / steps));
                frame.Value = i == steps ? to : new Thickness(lerp(from.Left, to.Left, k), lerp(from.Top, to.Top, k),
                    lerp(from.Right, to.Right, k), lerp(from.Bottom, to.Bottom, k));
                animation.KeyFrames.Add(frame);
            }
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Margin"));
            return animation;
        }

        static double lerp(double a, double b, double k)
        {
            return a + (b - a) * k;
        }

        public static int getRecordsNum()
        {
            return new AppSettings().recordsNum;
        }

        public static bool isShowPic()
        {
            return new AppSettings().isShowPic;
        }

        public static void Quit()
        {
            throw new QuitException();
        }
    }
}
