/*
 * Lets the user pick the colours of panel categories and write them to a per-instance colour file.
 * Each category handler loads that category's idle and in-use colours from colorSettings into two
 * brushes. It puts its own caption in lblView and opens the colour picker on the idle colour, and
 * btnView then toggles between the two. Set reads lblView's text and btnView's state to choose
 * which colorSettings field gets the picker's colour, and Save serializes the whole object. A
 * change reaches the file only after Set and then Save, and the constructor preselects None.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;

namespace DSS_Panel.ColorSettingsForm
{
    /// <summary>
    /// Interaction logic for ColorSettingsForm.xaml
    /// </summary>
    public partial class ColorSetts : Window
    {
        /// <summary>
        /// Idle and in-use colours of the category now shown; each category handler reloads both
        /// from colorSettings, and ButtonView_Click swaps rectView between them. Set does not
        /// refresh these brushes, so after a Set the toggle keeps showing the colours loaded at the
        /// last category click.
        /// </summary>
        private SolidColorBrush currentIdleViewColor, currentInUseViewColor;
        /// <summary>
        /// The settings object this window edits: Set writes picked colours into it and Save
        /// serializes it, so the caller can read edits back through this field.
        /// </summary>
        public ColorSettings colorSettings;
        /// <summary>
        /// Suffix that picks this instance's colour file, dssColors + fileName + .xml in the
        /// application folder.
        /// </summary>
        private string fileName;

        public ColorSetts(ColorSettings colorSettings, string fileName)
        {
            this.fileName = fileName;
            this.colorSettings = colorSettings;
            InitializeComponent();
            Icon = new BitmapImage(new Uri(@"pack://application:,,,/DSS_Panel;component/Resources/color.png", UriKind.RelativeOrAbsolute));

            // Tag holds the view state as a bool: false shows Idle, true shows In Use, and both
            // ButtonView_Click and Set read it with Convert.ToBoolean.
            btnView.Tag = false;

            // The settings hold colours as text that ColorConverter parses, such as #FFFF0000 for
            // opaque red; a string it cannot parse makes the constructor throw.
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.noneColor)));
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.inUseColor)));

            rectView.Tag = false;
            rectView.Fill = currentIdleViewColor;
            colorPicker.SelectedColor = currentIdleViewColor.Color;
            // Preselects the None category, so a Set before any category click writes noneColor.
            lblView.Content = "None";                                    
        }        

        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // Previews the picked colour in rectView by round-tripping it through its #AARRGGBB
            // text; SelectedColor must hold a value, since .Value is read.
            rectView.Fill = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorPicker.SelectedColor.Value.ToString())));
        }

        private void ButtonView_Click(object sender, RoutedEventArgs e)
        {            
            // A null sender marks an internal call from a category handler, which resets the view
            // to Idle without opening the picker. A real click flips the state and opens the
            // picker on the colour of the new side.
            if (sender != null)
            {
                // Flips the state: false (Idle) becomes true (In Use) and true becomes false.
                btnView.Tag = !Convert.ToBoolean(btnView.Tag);

                if (!Convert.ToBoolean(btnView.Tag))
                {
                    btnView.Content = "Idle";
                    rectView.Fill = currentIdleViewColor;
                    OpenColorPicker(currentIdleViewColor.Color.ToString());
                }
                else
                {
                    btnView.Content = "In Use";
                    rectView.Fill = currentInUseViewColor;
                    OpenColorPicker(currentInUseViewColor.Color.ToString());
                }
            }
            else
            {
                btnView.Tag = false;
                btnView.Content = "Idle";
                rectView.Fill = currentIdleViewColor;
            }
        }

        private void btnNone_Click(object sender, RoutedEventArgs e)
        {            
            // The button's caption becomes the key Set dispatches on after lower-casing, so
            // caption and case label must match.
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.noneColor)));
            // None shows noneColor on both sides, so the toggle only changes the caption.
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.noneColor)));
            rectView.Fill = currentIdleViewColor;
            // Resets btnView to Idle, so a following Set writes the idle field until the user
            // toggles again.
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void btnExt_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.extIdleColor)));
            // Ext reads the shared inUseColor, as Group and Co Line do, so editing one's In Use
            // colour changes all three.
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.inUseColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }        

        private void btnMyExt_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.myExtIdleColor)));
            // My Ext has its own in-use field, independent of the shared inUseColor.
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.myExtInUseColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.groupColor)));
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.inUseColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void btnCo_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.coLineColor)));
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.inUseColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void btnFeature_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.featureColor)));
            // Feature shows the same colour on both sides; toggling swaps between two identical
            // brushes.
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.featureColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void btnOneTouch_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.oneTouchColor)));
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.oneTouchColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }        

        private void btnOus_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.ousColor)));
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.ousColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void btnNotExists_Click(object sender, RoutedEventArgs e)
        {
            lblView.Content = ((Button)sender).Content;
            currentIdleViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.notExistsColor)));
            currentInUseViewColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(colorSettings.notExistsColor)));
            rectView.Fill = currentIdleViewColor;
            ButtonView_Click(null, null);
            OpenColorPicker(currentIdleViewColor.Color.ToString());
        }

        private void OpenColorPicker(string color)
        {
            // The string is the #AARRGGBB text of Color.ToString, for example #FFFF0000 for opaque
            // red, which ColorConverter turns back into a Color.
            colorPicker.SelectedColor = (Color)(ColorConverter.ConvertFromString(color));
            colorPicker.ColorMode = ColorMode.ColorCanvas;
            // Opening the drop-down right after setting the colour shows the canvas already on the
            // category's current colour.
            colorPicker.IsOpen = true;
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            // This dispatches on the label text copied from the clicked category button,
            // lower-cased, so each case must match a button's Content in lower case. Ext, My Ext,
            // Group and Co Line write a different field for In Use. Every other category writes
            // its single colour whatever btnView shows.
            switch(lblView.Content.ToString().ToLower())
            {
                // Label text matching no case falls through the switch without writing anything.
                case "none":
                    // Stores Color.ToString text, the same #AARRGGBB form the handlers parse back;
                    // it stays in memory until Save.
                    colorSettings.noneColor = colorPicker.SelectedColor.Value.ToString();                    
                    break;

                case "ext":
                    // Tag false means the Idle side is showing. The In Use branch writes the
                    // shared inUseColor, which Group, Co Line and the constructor's initial In Use
                    // view also read.
                    if (!Convert.ToBoolean(btnView.Tag))
                        colorSettings.extIdleColor = colorPicker.SelectedColor.Value.ToString();
                    else
                        colorSettings.inUseColor = colorPicker.SelectedColor.Value.ToString();
                    break;

                case "my ext":
                    // My Ext's In Use branch writes its own myExtInUseColor, leaving the other
                    // categories alone.
                    if (!Convert.ToBoolean(btnView.Tag))
                        colorSettings.myExtIdleColor = colorPicker.SelectedColor.Value.ToString();
                    else
                        colorSettings.myExtInUseColor = colorPicker.SelectedColor.Value.ToString();
                    break;

                case "group":
                    if (!Convert.ToBoolean(btnView.Tag))
                        colorSettings.groupColor = colorPicker.SelectedColor.Value.ToString();
                    else
                        colorSettings.inUseColor = colorPicker.SelectedColor.Value.ToString();
                    break;

                case "co line":
                    if (!Convert.ToBoolean(btnView.Tag))
                        colorSettings.coLineColor = colorPicker.SelectedColor.Value.ToString();
                    else
                        colorSettings.inUseColor = colorPicker.SelectedColor.Value.ToString();
                    break;


                case "feature":
                    colorSettings.featureColor = colorPicker.SelectedColor.Value.ToString();
                    break;


                case "one touch":
                    colorSettings.oneTouchColor = colorPicker.SelectedColor.Value.ToString();
                    break;

                case "ous":
                    colorSettings.ousColor = colorPicker.SelectedColor.Value.ToString();
                    break;


                case "background":
                    colorSettings.ousColor = colorPicker.SelectedColor.Value.ToString();
                    break;

                case "not exists":
                    colorSettings.notExistsColor = colorPicker.SelectedColor.Value.ToString();
                    break;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The path matches the one DSS_Config reads, so fileName "2" gives dssColors2.xml in
            // the application folder; the manager is disposed when the block ends and the window
            // stays open.
            using (BradaTro.Settings.CfgManager cfg = new BradaTro.Settings.CfgManager(AppDomain.CurrentDomain.BaseDirectory + "dssColors" + fileName + ".xml", colorSettings))
            {
                cfg.SerializeObjSettings(colorSettings);
            }
        }

        /// <summary>
        /// Closing does not undo Set: edits already written into colorSettings stay in that object
        /// even if Save was never pressed.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) { this.Close(); }

        private void btnBackground_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
