using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrivaZo.Classes;
using PrivaZo.UserControls;

namespace PrivaZo.ucWindows
{
    public partial class ucwShowPresentation : UserControl, IActivatablePage
    {
        /// <summary>
        /// Activatable page lifecycle method.
        /// </summary>
        public void OnActivate()
        {
            Globals.setControlPosition(VideoControls);
            dragButtonGreen = true;
            MainContainer.Margin = new Thickness(0, 0, 0, 0);

            Globals.windowMainScreen?.SetContentTopOffsetForMenu(withPx: true);

            // Border and background share one brush, so the button shows as a solid green block;
            // the mouse-over shade is a slightly darker green.
            bAllowDragDrop.NormalBorder = new SolidColorBrush(Color.FromRgb(33, 186, 69));
            bAllowDragDrop.NormalBackground = bAllowDragDrop.NormalBorder;
            bAllowDragDrop.MouseOverBorder = new SolidColorBrush(Color.FromRgb(22, 171, 57));
            bAllowDragDrop.MouseOverBackground = bAllowDragDrop.MouseOverBorder;

            svCardList.PanningMode = PanningMode.None;

            tbPresentationScreenSearch.Text = "";
            // Style is set to null first because assigning the same Style instance again is not a
            // change and would not reapply it. The cleared text then shows the placeholder.
            tbPresentationScreenSearch.Style = null;
            tbPresentationScreenSearch.Style = Application.Current.Resources["rPlaceHolder"] as Style;

            totalSeconds = 0;

            dataContext.stackPanel = CardList;
            // Removing before adding keeps exactly one subscription however often the page is
            // activated.
            dataContext.PropertyChanged -= dataContext_PropertyChanged;
            dataContext.PropertyChanged += dataContext_PropertyChanged;

            dataContext.miMainScreen = new MainImageSizes(drawCanvas.ActualWidth, drawCanvas.ActualHeight);
            gProgress.Visibility = bNeedToClearUI ? Visibility.Visible : Visibility.Collapsed;

            if (Globals.isShowClock != 1)
            {
                blTimer.Visibility = Visibility.Collapsed;
                showLessonTimeTimer?.Stop();
            }
            else
            {
                blTimer.Visibility = Visibility.Visible;

                // The timer is built once with a one-second interval. Its Tick handler is attached
                // only here, so later activations just restart it.
                if (showLessonTimeTimer == null)
                {
                    showLessonTimeTimer = new System.Windows.Threading.DispatcherTimer();
                    showLessonTimeTimer.Interval = new System.TimeSpan(0, 0, 1);
                    showLessonTimeTimer.Tick += dispatcherTimer_Tick;
                    showLessonTimeTimer.Start();
                }
                else
                    showLessonTimeTimer.Start();
            }

            var window = Window.GetWindow(this);
            // Passing true lets Window_PreviewKeyUp also see key-ups that a focused control has
            // already handled.
            window?.AddHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(Window_PreviewKeyUp), true);
            if (window != null)
            {
                // OnDeactivate removes these handlers, so each activation must be matched by one
                // deactivation or the handlers run twice.
                window.StateChanged += Window_StateChanged;
                window.Deactivated += Window_Deactivated;
                window.Closing += Window_Closing;
            }
        }

        /// <summary>
        /// Activatable page lifecycle method.
        /// </summary>
        public void OnDeactivate()
        {
            var window = Window.GetWindow(this);
            // A new delegate for the same method compares equal, so this removes the handler added
            // in OnActivate.
            window?.RemoveHandler(Keyboard.PreviewKeyUpEvent, new KeyEventHandler(Window_PreviewKeyUp));
            if (window != null)
            {
                window.StateChanged -= Window_StateChanged;
                window.Deactivated -= Window_Deactivated;
                window.Closing -= Window_Closing;
            }

            // Reset fullscreen mode.
            if (isFullScreen)
            {
                isFullScreen = false;

                parent = Globals.windowMainScreen;

                if (parent != null)
                {
                    parent.getTopMenu.Visibility = Visibility.Visible;
                    parent.SetContentTopOffsetForMenu(withPx: true);

                    parent.Topmost = false;
                }

                MainContainer.Margin = new Thickness(0, 0, 0, 0);
            }

            // Clear the canvas.
            drawCanvas.Children.Clear();

            // Reset variables.
            drwErase.IsDisabled = true;
            WhiteScreen.isActive = false;
            MainImage.Opacity = 1;
            wbMainHTML.Opacity = 1;
            meVideoPlayer.Opacity = 1;

            // Send the signal.
            dataContext.signalOwner = "main";
            dataContext.whiteScreen = WhiteScreen.isActive;

            // Without bNeedToClearUI the loaded presentation stays, and only the drawing and
            // fullscreen resets above apply.
            if (!bNeedToClearUI)
                return;

            VisibleChanged();

            if (sp != null)
            {
                try
                {
                    sp.Stop();
                    sp.Dispose();
                }
                catch { }
            }
        }

        private void SvCardList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            CardList.InvalidateVisual();

            if (e.HorizontalChange != 0)
            {
                if (_isTouchDown)
                    _isScrolled = true;
                else
                    _isScrolled = false;
                LazyLoadPresentationCard();
            }
        }

        #region HelperFunctions
        /// <summary>
        /// activation is passed by ref because a placeholder may be swapped for a new
        /// PresentationCard, and the caller must see that card.
        /// </summary>
        private void ActivateCard(ref CardActivation activation)
        {
            activation.card.imagesCollectionPointer = 0;
            foreach (var pc in CardList.Children.OfType<PresentationCard>())
            {
                pc.setInactive();
            }
            cardCurrentActiveIndex = activation.newIndex;
            // A ucMyBorder stands in for a card not built yet. It is replaced at the same index by
            // a card made from dCardList, and UpdateLayout gives that card its size before it is
            // centred.
            if (CardList.Children[activation.newIndex].GetType().Name == "ucMyBorder")
            {
                var placeholder = CardList.Children[activation.newIndex] as ucMyBorder;
                activation.card = getPresentationCard(dCardList[placeholder.cardID]);
                CardList.Children.Remove(placeholder);
                CardList.Children.Insert(activation.newIndex, activation.card);
                CardList.UpdateLayout();
            }
            else
                activation.card = CardList.Children[activation.newIndex] as PresentationCard;
            activation.card.setActive();
            activation.card.imagesCollectionPointer = 0;
            fillNotesAndCheatSheet(activation.card.cardID);
            centerCardInCardList(ref activation.card);
            // With cachePath "C:\c\", teacherID 5 and cardID 12, the file checked is
            // C:\c\dbcache\5\saved\12.xml, so cachePath must end with a separator.
            if (File.Exists((Globals.cachePath) + @"dbcache\" + Globals.teacherID + @"\saved\" + activation.card.cardID + ".xml"))
            {
                drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF21BA45"));
            }
            else
            {
                drwLoad.IconColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#99000000"));
            }
        }
        #endregion

        private struct CardActivation
        {
            public PresentationCard card;
            public ucwShowPresentation owner;
            public int newIndex;
        }
    }
}
