/*
 * Code-behind for a window that puts a loaded picture over a web map at true scale and measures
 * lengths on both the map and the picture. In distance mode, a left-button drag on the map records
 * start and end coordinates and draws a line labelled with its ground length in metres. In overlay
 * mode, a drag moves the picture. SetImageTransforms rebuilds its scale, rotation and offset from
 * the real-length, magnification and rotation text boxes and the map's zoom and latitude. The
 * sliders write those text boxes, and the text-changed handlers parse them and redraw. Map drag,
 * zoom and resize events rerun both SetImageTransforms and SetDistanceLine, because the screen
 * positions of fixed coordinates change.
 */
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Input;


namespace GMap_WPF_Test
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set on left-button down in distance mode; SetDistanceLine converts it back to pixels on
        /// every redraw, so the line stays on the same ground points when the map moves.
        /// </summary>
        PointLatLng StartPos; //測定開始の緯度経度
        PointLatLng EndPos; //測定終了の緯度経度
        /// <summary>
        /// Where a pinned picture's centre is anchored; starts at the map centre in
        /// Window_GMap_Loaded.
        /// </summary>
        PointLatLng ImagePos; //画像を置く緯度経度
        /// <summary>
        /// Both points are in OriginalImage's own coordinates and are used only for the measuring
        /// line drawn over the reference picture.
        /// </summary>
        Point StartPoint;
        Point EndPoint;

        /// <summary>
        /// Whole-number slider exponent; the magnification shown is 2 raised to it.
        /// </summary>
        double SliderPosition; //拡大率の実体
        double Rotation; //回転角度
        double Magnitude; //拡大率
        /// <summary>
        /// Replaced by a new group on every SetImageTransforms call rather than edited in place.
        /// </summary>
        TransformGroup TF_Group; // 画像の変形用
        /// <summary>
        /// Stays null until the picture is first placed with a click, so no offset is applied
        /// before then. When unpinned it holds a fixed screen offset that map drags do not change.
        /// </summary>
        TranslateTransform PositionTransform; // 画像の移動用
        BitmapImage m_bitmap;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_GMap_Loaded(object sender, RoutedEventArgs e)
        {
            // An English culture name containing "Japan", such as "Japanese (Japan)", switches the
            // map labels to Japanese.
            CultureInfo ci = CultureInfo.CurrentUICulture;
            if (ci.EnglishName.Contains("Japan"))
            {
                GMapProvider.Language = LanguageType.Japanese;
            }

            //// 地図プロバイダの設定
            gMap1.MapProvider = GMap.NET.MapProviders.BingMapProvider.Instance;
            // Tiles come from the server and are also kept in the local cache.
            GMaps.Instance.Mode = AccessMode.ServerAndCache;
            ////マップの中央を東京に設定
            gMap1.SetPositionByKeywords("Tokyo, Japan");

            // The limits are set before Zoom so that 17 falls inside them.
            gMap1.MinZoom = 1;
            gMap1.MaxZoom = 20;

            // Blocks the UI thread for 100 ms before the zoom and the second keyword lookup.
            Thread.Sleep(100);
            gMap1.Zoom = 17;

            ////マップの中央を東京に設定
            gMap1.SetPositionByKeywords("Tokyo, Japan");

            gMap1.ShowCenter = false;

            // Gives a pinned picture a valid anchor even if the user never clicks.
            ImagePos = gMap1.Position;

            // Only applies when XAML already supplies a picture; otherwise the size comes from
            // Button_LoadImage_Click.
            if (OriginalImage.Source != null)
            {
                OriginalImage.Width = OriginalImage.Source.Width;
                OriginalImage.Height = OriginalImage.Source.Height;
            }

            // Scale and rotation then act about the picture's centre rather than its top-left
            // corner.
            ImageOnMap.RenderTransformOrigin = new Point(0.5, 0.5);

            RadioButton_Distance.IsChecked = true;
            // The overlay picture stays hidden until overlay mode is chosen.
            ImageOnMap.Visibility = System.Windows.Visibility.Hidden;
        }

        private void gMap1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse coordinates are cast to int before conversion, so fractions of a pixel are
            // dropped.
            if (RadioButton_Distance.IsChecked == true)
                if (e.LeftButton == MouseButtonState.Pressed)
                    this.StartPos = gMap1.FromLocalToLatLng((int)e.GetPosition(gMap1).X, (int)e.GetPosition(gMap1).Y);


            if (RadioButton_Overlay.IsChecked == true)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Unpinned, the picture is offset in screen pixels, with half its size
                    // subtracted so the click marks its centre. Pinned, the click is stored as a
                    // coordinate, and SetImageTransforms turns it back into pixels.
                    if (Check_Pinned.IsChecked == false)
                        PositionTransform = new TranslateTransform(e.GetPosition(gMap1).X - ImageOnMap.ActualWidth / 2, e.GetPosition(gMap1).Y - ImageOnMap.ActualHeight / 2);
                    else
                        ImagePos = gMap1.FromLocalToLatLng((int)e.GetPosition(gMap1).X, (int)e.GetPosition(gMap1).Y);

                    SetImageTransforms();
                }
                // Half opacity while a button is held lets the map show through; MouseUp restores
                // it.
                ImageOnMap.Opacity = 0.5;

            }
        }

        private void gMap1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ImageOnMap.Opacity = 1;
        }

        private void gMap1_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void gMap1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Takes the release point as the final end, so a click with no movement still redraws
            // the line.
            if (RadioButton_Distance.IsChecked == true)
                if (e.LeftButton == MouseButtonState.Released)
                {
                    this.EndPos = gMap1.FromLocalToLatLng((int)e.GetPosition(gMap1).X, (int)e.GetPosition(gMap1).Y);
                    SetDistanceLine();
                }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            DistanceLabel.Visibility = System.Windows.Visibility.Visible;
        }

        private void Slider_Expand_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // (int) drops the fraction and leaves the whole-number slider value. The
            // magnification steps are powers of two from 2^-10 to 2^10.
            SliderPosition = (int)Slider_Expand.Value;
            // Writing the text raises Text_Expand_TextChanged, which parses it into Magnitude and
            // redraws; for example, slider value 3 gives "8".
            Text_Expand.Text = Math.Pow(2, SliderPosition).ToString();   // 拡大率を画像に反映
        }

        private void RadioButton_Distance_Checked(object sender, RoutedEventArgs e)
        {
            DistanceLabel.Visibility = System.Windows.Visibility.Visible;

        }

        private void RadioButton_Overlay_Checked(object sender, RoutedEventArgs e)
        {
            DistanceLabel.Visibility = System.Windows.Visibility.Hidden;
            // The picture becomes visible here and stays visible if distance mode is chosen again;
            // only the distance line is hidden.
            ImageOnMap.Visibility = System.Windows.Visibility.Visible;

            DistanceLine.Visibility = System.Windows.Visibility.Hidden;
            SetImageTransforms();

        }

        private void gMap1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void gMap1_MouseMove(object sender, MouseEventArgs e)
        {
            if (RadioButton_Distance.IsChecked == true)
            {

                //左ボタンが押されているなら
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The line and label follow the cursor while the button is held.
                    this.EndPos = gMap1.FromLocalToLatLng((int)e.GetPosition(gMap1).X, (int)e.GetPosition(gMap1).Y);
                    SetDistanceLine();
                }
            }

            if (RadioButton_Overlay.IsChecked == true)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (Check_Pinned.IsChecked == false)
                        PositionTransform = new TranslateTransform(e.GetPosition(gMap1).X - ImageOnMap.ActualWidth / 2, e.GetPosition(gMap1).Y - ImageOnMap.ActualHeight / 2);
                    else
                        ImagePos = gMap1.FromLocalToLatLng((int)e.GetPosition(gMap1).X, (int)e.GetPosition(gMap1).Y);

                    SetImageTransforms();
                }
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes 0, 1 and 2 pick Bing road, satellite and hybrid maps. The label language is
            // set for 0 and 2 only, and only for a Japanese UI culture.
            if (Combo_Map.SelectedIndex == 0)
            {
                if (CultureInfo.CurrentUICulture.EnglishName.Contains("Japan"))
                    GMapProvider.Language = LanguageType.Japanese;

                gMap1.MapProvider = GMap.NET.MapProviders.BingMapProvider.Instance;

            }
            if (Combo_Map.SelectedIndex == 1)
            {
                gMap1.MapProvider = GMap.NET.MapProviders.BingSatelliteMapProvider.Instance;
            }
            if (Combo_Map.SelectedIndex == 2)
            {
                if (CultureInfo.CurrentUICulture.EnglishName.Contains("Japan"))
                    GMapProvider.Language = LanguageType.Japanese;
                gMap1.MapProvider = GMap.NET.MapProviders.BingHybridMapProvider.Instance;
            }

        }

        private void Text_Expand_TextChanged(System.Object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            if (OriginalImage == null)
                return;

            // TryParse writes Magnitude directly and sets it to 0 on failure.
            if (double.TryParse(Text_Expand.Text, out Magnitude))
                SetImageTransforms();
            else
            {
                // Resetting the text raises this handler again with a number from the slider, so
                // the bad entry is replaced with the value from the slider position.
                System.Windows.MessageBox.Show("数字を入力してください。");
                SliderPosition = (int)Slider_Expand.Value;
                Text_Expand.Text = Math.Pow(2, SliderPosition).ToString();
            }

        }

        private void gMap1_OnMapZoomChanged()
        {
            if (OriginalImage == null)
                return;

            // A zoom change alters metres per pixel, so the scale must be rebuilt and the line's
            // pixel ends recomputed.
            if (double.TryParse(Text_Expand.Text, out Magnitude))
            {
                SetImageTransforms();
            }
            else
            {
                System.Windows.MessageBox.Show("数字を入力してください。");
                SliderPosition = (int)Slider_Expand.Value;
                Text_Expand.Text = Math.Pow(2, SliderPosition).ToString();
            }
            if (RadioButton_Distance.IsChecked == true)
                SetDistanceLine();
        }

        /// <summary>
        /// Does nothing if either the magnification or the real-length text fails to parse, which
        /// leaves the previous transform in place.
        /// </summary>
        private void SetImageTransforms()
        {
            if (OriginalImage == null)
                return;

            double ActualLength;
            
            if (double.TryParse(Text_Expand.Text, out Magnitude) && double.TryParse(Text_ActualLength.Text, out ActualLength))
            {
                // 変形用のグループを新規で作る
                TF_Group = new TransformGroup();

                double ActualImageWidth = 1;//m
                double EquatorEarthLength = 4.00749724023638E+07;//m
                double Angle_360 = 2 * Math.PI;
                // Metres per screen pixel at the map centre's latitude, for 256-pixel tiles
                // doubling in count with each zoom step. At the equator and zoom 17 this is
                // 40074972 / (256 · 131072) ≈ 1.194 m.
                double EarthLength = EquatorEarthLength * Math.Cos(Angle_360 * gMap1.Position.Lat / 360) / (256 * Math.Pow(2, gMap1.Zoom));
                // The inverse: map pixels per metre, about 0.837 in that example.
                double ImagePxCount = ActualImageWidth / EarthLength;
                // Works out to ImageOnMap.ActualHeight / (ActualLength · Magnitude). The entered real
                // length and the magnification together set how many metres the image's full
                // height represents. Zero in either text box makes this zero, and the scale
                // becomes infinite.
                double Expand = OriginalImage.Height / ((ActualLength * Magnitude) * (OriginalImage.Height / ImageOnMap.ActualHeight));
                // Dividing the x scale by this ratio makes the drawn width-to-height ratio match
                // the source bitmap even if ImageOnMap is laid out with another aspect. ScaleY =
                // ImagePxCount / Expand, so the drawn height is ActualLength·Magnitude metres.
                // Example: length 100, magnification 1, layout height 400 gives Expand 4 and, at
                // equator zoom 17, a scale of about 0.209, or about 83.7 px ≈ 100 m.
                double AspectCorrection = ((OriginalImage.Height / OriginalImage.Width) / (ImageOnMap.ActualHeight / ImageOnMap.ActualWidth));

                // 各変形に該当するインスタンスを作成
                TF_Group.Children.Add(new ScaleTransform((ImagePxCount / (Expand * AspectCorrection)), ImagePxCount / Expand));
                // Rotation is in degrees and turns about the centre. The translation added after
                // scale and rotation moves the finished picture. When pinned, it is rebuilt from
                // ImagePos on each call, so drags and zooms carry the picture along with the map.
                TF_Group.Children.Add(new RotateTransform(Rotation));

                // 移動位置の調整
               
                if (Check_Pinned.IsChecked == true)
                    PositionTransform = new TranslateTransform(gMap1.FromLatLngToLocal(ImagePos).X + gMap1.Margin.Left - ImageOnMap.ActualWidth / 2, gMap1.FromLatLngToLocal(ImagePos).Y + gMap1.Margin.Top - ImageOnMap.ActualHeight / 2);
                


                //// 移動位置の調整用のインスタンスがあったならば
                if (PositionTransform != null)
                {
                    TF_Group.Children.Add(PositionTransform);
                }

                // 変形を画像に反映
                ImageOnMap.RenderTransform = TF_Group;
                // Set again because RenderTransformOrigin must stay at the centre for the scale
                // and rotation above.
                ImageOnMap.RenderTransformOrigin = new Point(0.5, 0.5);

            }
        }

        /// <summary>
        /// Redraws the map line from the stored coordinates and labels its ground length. Before
        /// any click, both ends are the default coordinate.
        /// </summary>
        private void SetDistanceLine()
        {
            GPoint StartPosPx, EndPosPx;
            StartPosPx = gMap1.FromLatLngToLocal(StartPos);
            EndPosPx = gMap1.FromLatLngToLocal(EndPos);

            // Local map pixels are shifted by gMap1's margin into the coordinate space of
            // DistanceLine's container.
            DistanceLine.X1 = StartPosPx.X + gMap1.Margin.Left;
            DistanceLine.Y1 = StartPosPx.Y + gMap1.Margin.Top;
            DistanceLine.X2 = EndPosPx.X + gMap1.Margin.Left;
            DistanceLine.Y2 = EndPosPx.Y + gMap1.Margin.Top;
            DistanceLine.Visibility = System.Windows.Visibility.Visible;

            double LineLength = Math.Sqrt(Math.Pow(StartPosPx.X - EndPosPx.X, 2) + Math.Pow(StartPosPx.Y - EndPosPx.Y, 2));
            // The pixel length times metres per pixel at the start point's latitude; for example,
            // 100 px at the equator and zoom 17 is about 119.43 m.
            double EarthPosLength = 4.00749724023638E+07 * Math.Cos(2 * Math.PI * StartPos.Lat / 360) / (256 * Math.Pow(2, gMap1.Zoom)) * LineLength;
            // Cut, not rounded, to two decimals, then formatted with group separators, so 1234.567
            // shows as "1,234.56".
            DistanceLabel.Content = "Distance:" + (((int)(EarthPosLength * 100)) / 100d).ToString("N") + "m";
        }

        private void Slider_Rotation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Setting the text raises Text_Rotation_TextChanged, which parses Rotation and redraws
            // the picture.
            Text_Rotation.Text = ((int)Slider_Rotation.Value).ToString();
        }

        private void Text_Rotation_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (OriginalImage == null)
                return;

            if (double.TryParse(Text_Rotation.Text, out Rotation))
                SetImageTransforms();
            else
            {
                System.Windows.MessageBox.Show("数字を入力してください。");

                // Writing back the slider value raises this handler again with a number.
                Text_Rotation.Text = ((int)Slider_Rotation.Value).ToString();
            }
        }

        private void Button_LoadImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FilterIndex = 1;
            ofd.Filter = "画像ファイル(.BMP,.png,.jpg)|*.bmp;*.png;*.jpg;*.jpeg|" +
                                               "All Files (*.*)|*.*";

            bool? res = ofd.ShowDialog();

            if (res == true)
            {
                {
                    if (m_bitmap != null)
                    {
                        m_bitmap = null;
                    }
                    m_bitmap = new BitmapImage();
                    m_bitmap.BeginInit();
                    // OnLoad reads the whole file into memory during EndInit.
                    m_bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    m_bitmap.UriSource = new Uri(ofd.FileName);
                    m_bitmap.EndInit();
                }

                // OriginalImage is sized to the bitmap's DPI-based width and height, and
                // ImageOnMap shares the same bitmap as the overlay.
                OriginalImage.Source = m_bitmap;
                OriginalImage.Width = OriginalImage.Source.Width;
                OriginalImage.Height = OriginalImage.Source.Height;


                ImageOnMap.Source = m_bitmap;
            }

        }

        private void gMap1_OnMapDrag()
        {
            // Runs in both modes: a pinned picture follows the map, while an unpinned one keeps
            // its screen offset.
            SetImageTransforms();
            if (RadioButton_Distance.IsChecked == true)
                SetDistanceLine();
        }

        /// <summary>
        /// Clipping to the panel's own bounds keeps a scaled or moved overlay from drawing outside
        /// it.
        /// </summary>
        private void MapPanel1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //マップのクリップを設定
            MapPanel1.Clip = new RectangleGeometry(new Rect(0, 0, e.NewSize.Width, e.NewSize.Height));
        }

        private void Button_SaveImage_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FilterIndex = 1;
            dialog.Filter = "画像ファイル(.png)|*.png|" +
                                               "All Files (*.*)|*.*";

            if (dialog.ShowDialog() == true)
            {
                // Captures the panel at 96 dpi, with its size truncated to whole pixels, including
                // whatever is drawn over the map.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)MapPanel1.ActualWidth, (int)MapPanel1.ActualHeight, 96d, 96d, PixelFormats.Pbgra32);

                rtb.Render(MapPanel1);

                PngBitmapEncoder png = new PngBitmapEncoder();

                png.Frames.Add(BitmapFrame.Create(rtb));

                // The stream comes from the chosen file and is closed when the using block ends.
                using (Stream stm = dialog.OpenFile())
                {
                    png.Save(stm);
                }


            }


        }

        private void OriginalImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps BottomBar just under the reference picture, overlapping it by 2 units, at a
            // fixed left offset of 130.
            BottomBar.Margin = new System.Windows.Thickness(130, OriginalImage.Margin.Top + OriginalImage.ActualHeight - 2, 0, 0);

        }

        private void gMap1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-button presses also fade the overlay, in either mode, until the matching
            // button-up handler restores it.
            ImageOnMap.Opacity = 0.5;
        }

        private void gMap1_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            ImageOnMap.Opacity = 1;
        }

        private void OriginalImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Start of a measurement on the reference picture; the line appears only once the
            // mouse moves with the button held.
            StartPoint = e.GetPosition(OriginalImage);
        }

        private void OriginalImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void OriginalImage_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                EndPoint = e.GetPosition(OriginalImage);
                // Points relative to OriginalImage are shifted by its margin into the container
                // holding DistanceLine2.
                DistanceLine2.X1 = StartPoint.X + OriginalImage.Margin.Left;
                DistanceLine2.Y1 = StartPoint.Y + OriginalImage.Margin.Top;
                DistanceLine2.X2 = EndPoint.X + OriginalImage.Margin.Left;
                DistanceLine2.Y2 = EndPoint.Y + OriginalImage.Margin.Top;
                DistanceLine2.Visibility = System.Windows.Visibility.Visible;

                double ActualLength;
                // The line is drawn even when the length text is not a number; only the label is
                // skipped.
                if (!double.TryParse(Text_ActualLength.Text, out ActualLength))
                    return;

                // Image units per metre, taking the picture's full height as the real length
                // without the magnification. A height of 500 and a length of 50 give 10, so a
                // 30-by-40 drag of 50 units reads 5.000 m.
                double px = OriginalImage.Height / ActualLength;
                DistanceLabel2.Content = "長さ：" + (Math.Sqrt(Math.Pow(StartPoint.X - EndPoint.X, 2) + Math.Pow(StartPoint.Y - EndPoint.Y, 2)) / px).ToString("N3") + "(m)";


            }

        }

        private void gMap1_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            // A resize moves where fixed coordinates fall in local pixels, so the pinned picture
            // and the line are redrawn.
            SetImageTransforms();

            if (RadioButton_Distance.IsChecked == true)
                SetDistanceLine();
        }
    }
 }
