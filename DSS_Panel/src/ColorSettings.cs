/*
 * Keeps the panel's colors as strings that XmlSerializer can save and load, plus matching WPF
 * brushes built from them. The brush fields are marked XmlIgnore, so after the strings are loaded
 * or edited the brushes stay null or stale until SetBrushes runs.
 */
using System.Windows.Media;
using System.Xml.Serialization;

namespace DSS_Panel
{
    public class ColorSettings
    {
        [XmlIgnore]
        public SolidColorBrush noneBrush;
        [XmlIgnore]
        public SolidColorBrush myExtIdleBrush;
        [XmlIgnore]
        public SolidColorBrush extIdleBrush;
        [XmlIgnore]
        public SolidColorBrush myExtInUseBrush;
        [XmlIgnore]
        public SolidColorBrush inUseBrush;
        [XmlIgnore]
        public SolidColorBrush groupBrush;
        [XmlIgnore]
        public SolidColorBrush coLineBrush;
        [XmlIgnore]
        public SolidColorBrush featureBrush;
        /// <summary>
        /// The XmlIgnore attribute still applies to the field below despite the blank lines, which
        /// keeps this brush out of the XML.
        /// </summary>
        [XmlIgnore]


        public SolidColorBrush oneTouchBrush;
        [XmlIgnore]
        public SolidColorBrush ousBrush;
        [XmlIgnore]


        public SolidColorBrush notExistsBrush;
        /// <summary>
        /// Rebuilds every brush from its color string. If ColorConverter cannot parse a string,
        /// this throws partway through: brushes set before that point get their new values and
        /// later ones keep their old ones.
        /// </summary>
        public void SetBrushes()
        {
            noneBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(noneColor));
            myExtIdleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(myExtIdleColor));
            extIdleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(extIdleColor));
            myExtInUseBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(myExtInUseColor));
            inUseBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(inUseColor));
            groupBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(groupColor));
            coLineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(coLineColor));
            featureBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(featureColor));
            oneTouchBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(oneTouchColor));
            ousBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ousColor));
            notExistsBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(notExistsColor));
        }

        /// <summary>
        /// Each default is a named brush turned into ARGB hex text, such as "#FF808080" for gray,
        /// which ColorConverter reads back in SetBrushes.
        /// </summary>
        public string noneColor = Brushes.Gray.ToString();
        public string myExtIdleColor = Brushes.SeaGreen.ToString();
        public string extIdleColor = Brushes.Chartreuse.ToString();
        public string myExtInUseColor = Brushes.Orange.ToString();
        public string inUseColor = Brushes.Red.ToString();
        public string groupColor = Brushes.Yellow.ToString();
        public string coLineColor = Brushes.Blue.ToString();
        public string featureColor = Brushes.BlueViolet.ToString();
        public string oneTouchColor = Brushes.Aquamarine.ToString();
        public string ousColor = Brushes.White.ToString();
        /// <summary>
        /// Defaults to the same red as inUseColor.
        /// </summary>
        public string notExistsColor = Brushes.Red.ToString();


    }
}
