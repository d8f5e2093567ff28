/*
 * Shows a fixed text as ticker lines, one per "\n"-separated part, with NewsShower timing and
 * layout. GetNextItem hands out each line once and never restarts, so after the last line scrolls
 * out ChangeItem finds the panel empty and raises ItemsEnded.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace WpfClient
{
    public class TextShower : NewsShower
    {
        protected string[] textLines;
        protected int currentLine = -1;

        public TextShower(string text)
        {
            InitText(text);
        }

        public TextShower(StackPanel panel, string text) : base(panel)
        {
            InitText(text);
        }

        /// <summary>
        /// Also puts a copy of every line into hiddenPanel at once, on the calling thread.
        /// </summary>
        public TextShower(StackPanel panel, StackPanel hiddenPanel, string text) : base(panel)
        {
            InitText(text);

            foreach (string textline in textLines)
                hiddenPanel.Children.Add(CreateItem(textline));
        }

        protected void InitText(string text)
        {
            textLines = text.Split(new string[] { "\n" }, StringSplitOptions.None);
        }

        protected override string GetNextItem()
        {
            currentLine++;
            
            if(currentLine >= textLines.Length)
                return null;

            return textLines[currentLine];
        }

        /// <summary>
        /// Like the base item but in white with no margin.
        /// </summary>
        protected override FrameworkElement CreateItem(string text)
        {
            return new Label()
            {
                Content = text,
                FontSize = 26,
                Margin = new Thickness(0),
                Foreground = Brushes.White,
                FontFamily = new FontFamily("Times New Roman"),
                Height = 40,
                Opacity = 0
            };
        }
    }
}
