/*
 * A tab item that renders one Screen. The constructor sets the screen as the data context and
 * builds its canvas from each layer's viscons, filling container viscons' child canvases
 * recursively. A PNG snapshot of the canvas is written to the screen's screenshot folder and
 * reloaded as a preview image. The snapshot is taken each time the header tooltip opens, and once
 * per tab on the first click or focus. Hovering the header text block shows the preview in a
 * popup, which closes on mouse leave. On read-only terminals in Run mode, a near-transparent
 * overlay covers the screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework;
using EVRELIO.SNET.Common;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL;
using EVRELIO.SNETFACE.SNETFaceFramework;
using EVRELIO.SNETFACE.PLVisualIcons.VisconSNETFaceBase;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Interfaces;
using EVRELIO.SNETFACE.SNETFaceFramework.Entities.PL.Screen;
using EVRELIO.EXECUTOR.Subsystem.BusinessFramework.Managers;
using System.IO;
using EVRELIO.SNET.Platform.Common.Entities;
using EVRELIO.EXECUTOR.Utilities;

namespace EVRELIO.EXECUTOR.Subsystem.Workspace.PL
{
    /// <summary>
    /// Interaction logic for ScreenTabItem.xaml
    /// </summary>
    public partial class ScreenTabItem : TabItem
    {
        /// <summary>
        /// The popup and image are created once per tab and reused. Each snapshot replaces the
        /// image source, and each hover reuses the popup.
        /// </summary>
        Popup _ScreenPopUP;
        Image _ScreenImage;
        /// <summary>
        /// Mouse enter event occurs multiple times when tabitem selected.To overcome this problem we need this flag.This flag is not required from WPF side
        /// for property window custom control.
        /// </summary>
        int _MouseEnterCount;
        public ScreenTabItem(Screen screen)
        {
            InitializeComponent();
            _ScreenPopUP = new Popup();
            _ScreenImage = new Image();
            // The data context must be set before any snapshot, because SaveScreenSnapshot reads
            // the Screen back from it.
            this.DataContext = screen;

            InitializeScreenUI(screen);
        }

        #region Private Methods
        private void InitializeScreenUI(Screen screen)
        {
            // Creates the screenshot folder for this screen ID up front. SaveScreenSnapshot
            // creates it again if the path is non-empty and the folder is missing.
            ExecutorUIController.Instance.CreateDirectoryForScreenShot(screen.ScreenId);
            foreach (Layer layer in screen.ScreenLayers)
            {
                foreach (IRunViscon viscon in layer.ScreenElements)
                {
                    // Each top-level viscon is prepared with its whole subtree before it is added.
                    // Viscons are added in layer order, so later layers draw above earlier ones.
                    VisconControlIfFaceBase visconCntrl = SetParametersToVisconSubtree(viscon);
                    screenCanvas.Children.Add(visconCntrl);
                }
            }
            // This canvas is added last, so it sits above every viscon. Its non-null background
            // keeps it hit-testable even at 0.01 opacity, so it takes mouse input meant for the
            // controls below while they stay visible. The mode must equal "Run" exactly, because
            // string.Equals is case-sensitive.
            if (ExecutorApplicationSettings.Instance.IsReadOnlyTerminal
                && string.Equals(ExecutorApplicationSettings.Instance.ExecutionMode, "Run"))
            {
                Canvas canvas = new Canvas();
                canvas.Opacity = 0.01;
                canvas.Background = Brushes.AntiqueWhite;
                canvas.Height = ScreenManager.SCREEN_HEIGHT;
                canvas.Width = ScreenManager.SCREEN_WIDTH;
                screenCanvas.Children.Add(canvas);
            }
          
        }
        private void HeaderToolTipBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Refreshes the preview each time the tooltip opens, regardless of the once-only
            // counter.
            SaveScreenSnapshot();
        }

        /// <summary>
        /// Save a snapshot image of the screen canvas and use it as preview image
        /// </summary>
        public void SaveScreenSnapshot()
        {
            try
            {

                Canvas targetTemplate = screenCanvas;

                // The bitmap covers the canvas offset plus the screen size, and is then cropped
                // starting at that offset. For example, an offset of (10, 20) gives a (10+W) by
                // (20+H) bitmap, which is cropped back to W by H at (10, 20).
                Vector v = VisualTreeHelper.GetOffset(targetTemplate);

                Rect bounds = new Rect(v.X, v.Y, ScreenManager.SCREEN_WIDTH, ScreenManager.SCREEN_HEIGHT);

                RenderTargetBitmap rtb = new RenderTargetBitmap(
                        (int)Math.Round(bounds.Right), (int)Math.Round(bounds.Bottom), 96, 96, PixelFormats.Default);
                rtb.Render(targetTemplate);

                //return a cropped image.
                CroppedBitmap cb = new CroppedBitmap(rtb, new Int32Rect(
                        (int)Math.Round(bounds.Left), (int)Math.Round(bounds.Top),
                        (int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height)));
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(cb));

                // Save the image in solution folder
                Screen screen = this.DataContext as Screen;
                {
                    // Both the folder and the file name come from the screen ID, so each snapshot
                    // overwrites the previous file.
                    if ((!string.IsNullOrEmpty(ExecutorUIController.Instance.ScreenshotPath[screen.ScreenId])) && !Directory.Exists(ExecutorUIController.Instance.ScreenshotPath[screen.ScreenId]))
                    {
                        Directory.CreateDirectory(ExecutorUIController.Instance.ScreenshotPath[screen.ScreenId]);
                    }
                    using (var fs = System.IO.File.Create(Path.Combine(ExecutorUIController.Instance.ScreenshotPath[screen.ScreenId], screen.ScreenId + ".png")))
                    {
                        pngEncoder.Save(fs);
                    }
                }
                var screenShotImage = new BitmapImage();
                screenShotImage.BeginInit();
                // Read now and not from WPF's image cache, so the file is free for the next snapshot.
                screenShotImage.CacheOption = BitmapCacheOption.OnLoad;
                screenShotImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                screenShotImage.UriSource = new Uri(Path.Combine(ExecutorUIController.Instance.ScreenshotPath[screen.ScreenId], screen.ScreenId + ".png"));
                screenShotImage.EndInit();
                _ScreenImage.Source = screenShotImage;
            }
            catch (Exception excep)
            {
                // Any failure while rendering, writing or loading is logged and shown to the user,
                // and the preview keeps its previous source.
                PlatformDiagnosticLogger.Instance.Logger.Error("ExecutorWorkspace", excep.Message, excep.StackTrace);
                MessageBox.Show(excep.Message);
            }
        }

        private void screenTabItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TabItem).Focus();
            // The counter is only ever incremented, so clicks and focus together take at most one
            // snapshot per tab instance.
            if (_MouseEnterCount == 0)
            {
                SaveScreenSnapshot();
                _MouseEnterCount++;
            }
        }
        /// <summary>
        /// Set deserialized parameters to the viscon and its child viscons recursively
        /// </summary>
        /// <param name="viscon"></param>                
        private VisconControlIfFaceBase SetParametersToVisconSubtree(IRunViscon viscon)
        {
            // Returns the viscon as a control. The recursion fills each container's child canvas
            // depth-first before the container itself is returned.
            VisconControlIfFaceBase visConCntrl = viscon as VisconControlIfFaceBase;
            viscon.SetDeserializedParameterToRunViscon();

            // Only container viscons have children, and their controls go into the container's own
            // canvas rather than the screen canvas.
            if (viscon is IContainerViscon)
            {
                IfFaceWPFCanvas IfFaceCanvas = (viscon as IContainerViscon).GetChildIfFaceCanvas() as IfFaceWPFCanvas;
                (viscon as IViscon).GetVisconPosition();

                foreach (IRunViscon childViscon in (viscon as IViscon).GetContentViscons())
                {
                    VisconControlIfFaceBase childVisCntrl = SetParametersToVisconSubtree(childViscon);
                    IfFaceCanvas.Children.Add(childVisCntrl);
                }
            }
            return visConCntrl;
        }

        private void txtBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // The popup's child is the shared image, so it shows the latest snapshot, or an empty
            // image before the first one.
            _ScreenPopUP.Child = _ScreenImage;
            _ScreenPopUP.PlacementTarget = txtBlock;
            _ScreenPopUP.IsOpen = true;
            // StaysOpen keeps the popup up when the user clicks elsewhere, so only mouse leave
            // closes it.
            _ScreenPopUP.StaysOpen = true;
        }
        private void txtBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            _ScreenPopUP.IsOpen = false;
            _ScreenPopUP.StaysOpen = false;
        }
        #endregion

        private void TabItem_GotFocus(object sender, RoutedEventArgs e)
        {
            // Uses the same counter as the click handler, so whichever event fires first takes the
            // snapshot.
            if (_MouseEnterCount == 0)
            {
                SaveScreenSnapshot();
                _MouseEnterCount++;
            }
        }
    }
}
