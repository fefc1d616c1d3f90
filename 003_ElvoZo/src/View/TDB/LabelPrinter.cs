/*
 * Prints a label with three text fields (header, model and serial number) at positions and sizes
 * loaded from application settings. Fonts, field rectangles and the header mode are static and
 * shared by every label, while each instance carries its own texts. The header is chosen once,
 * when a label is constructed, from the current mode and the model's prefix. When printing, each
 * field's font shrinks in 2-point steps until the text fits its width. Its vertical and horizontal
 * position is then nudged by the amount the font shrank. The first instance created relays static
 * mode changes as property notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Drawing;
using ElvoZo.Properties;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Text.RegularExpressions;

namespace ElvoZo.View.TDB
{
    class LabelPrinter : PrintDocument, INotifyPropertyChanged
    {
        /// <summary>
        /// The first constructed label; SetStaticField raises notifications through it, so mode
        /// changes made before any instance exists notify nobody.
        /// </summary>
        static LabelPrinter instance = null;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Static counterpart of SetField, used for the shared mode, that notifies through the
        /// remembered instance if there is one.
        /// </summary>
        protected static bool SetStaticField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            if (instance != null)
                instance.OnPropertyChanged(propertyName);
            return true;
        }

        /*
         *  PRINT METHOD
         */

        private static Settings settings = Settings.Default;

        /// <summary>
        /// Far line alignment puts the text on the bottom edge of its rectangle, which the descent
        /// correction in PrintAdjusted relies on.
        /// </summary>
        private static StringFormat Format = new StringFormat(StringFormatFlags.LineLimit)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Far
        };

        public static Font HeaderFont { get; set; }
        public static Font ModelFont { get; set; }
        public static Font SNFont { get; set; }
        public static RectangleF HeaderRect { get; set; }
        public static RectangleF ModelRect { get; set; }
        public static RectangleF SNRect { get; set; }

        public String Header { get; set; }
        public String Model { get; set; }
        public String SN { get; set; }

        /*
         *  MODEL HEADER
         */

        private static string AODPHeader = "Air operated diaphragm pump";
        /// <summary>
        /// Regex prefixes tried by HeaderFromModel, which returns the first one in enumeration
        /// order that matches, ignoring case; for example "CTM40" gives "Magnetic driven
        /// centrifugal pump".
        /// </summary>
        private static Dictionary<string, string> Headers = new Dictionary<string, string>
        {
            { "^CTI",   "Centrifugal pump" },
            { "^CTH",   "Centrifugal pump" },
            { "^CTM",   "Magnetic driven centrifugal pump" },
            { "^CTV",   "Vertical centrifugal pump" },
            { "^CTS",   "Self-priming centrifugal pump" },
            { "^T",     "Air operated diaphragm pump" },
            { "^D",     "Pulsation dampener" },
            { "^FTA",   "Filter Units" },
            { "^NM",    "Pneumixer" },
            { "^P",     "Pulsation dampener" }
        };

        private static string[] modes = { "Auto", "AODP", "None" };
        private static string _mode = modes[0];

        public string HeaderMode
        {
            // Shows the "None" mode as "Brak" for display; the Mode setter maps "Brak" back.
            get { return _mode.Replace("None", "Brak"); }
        }

        public static string Mode
        {
            get { return _mode; }
            // Null becomes empty, and the value is matched case-insensitively against the modes,
            // so "aodp" stores "AODP" and saves it to settings; a value matching no mode leaves
            // the current mode unchanged.
            set
            {
                string mode = (value ?? "").Replace("Brak", "None");
                foreach (string m in modes)
                    if (String.Compare(m, mode, true) == 0)
                    {
                        SetStaticField(ref _mode, m, "HeaderMode");
                        // Store Setting
                        settings.HeaderlMode = m;
                        settings.Save();
                    }
            }
        }

        /// <summary>
        /// Fonts must exist before LoadSettings runs. The mode it sets here comes before any
        /// instance exists, so no notification is raised.
        /// </summary>
        static LabelPrinter()
        {
            HeaderFont = new Font("Arial", 13, FontStyle.Bold);
            ModelFont = new Font("Arial", 18, FontStyle.Bold);
            SNFont = new Font("Arial", 14, FontStyle.Bold);
            LoadSettings();
        }

        public LabelPrinter()
        {
            // If no global instance exists yet, use this one
            if (instance == null)
                instance = this;
        }

        /// <summary>
        /// The header follows the mode at construction time; later mode changes do not alter an
        /// existing label.
        /// </summary>
        public LabelPrinter(string model, string sn)
            : this()
        {
            Header = HeaderFromModel(model);
            Model = model;
            SN = sn;
        }

        /// <summary>
        /// Sizes are in millimetres because printing sets PageUnit to Millimeter; only positions
        /// come from settings.
        /// </summary>
        public static void LoadSettings()
        {
            Mode = settings.HeaderlMode;

            HeaderRect = new RectangleF(settings.HeaderPosition, new SizeF(88f, 6f));
            ModelRect = new RectangleF(settings.ModelPosition, new SizeF(72f, 8f));
            SNRect = new RectangleF(settings.SNPosition, new SizeF(53f, 7f));
        }

        public static void LoadLegacySettings()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            // Header Mode
            Mode = appSettings["LabelHeaderMode"];
        }

        /// <summary>
        /// Builds the key "&lt;name&gt;Position" and returns false if settings have no such
        /// property. Each argument overrides one coordinate only if it parses, so "SN", "5", "x"
        /// sets X to 5, keeps Y and returns true. The point is only put into settings, not saved,
        /// and the rectangles pick it up only when LoadSettings runs again.
        /// </summary>
        public static bool LoadSetting(String name, String arg1, String arg2)
        {
            bool loaded = false;
            string setting = String.Format("{0}Position", name);

            if (settings.Properties[setting] == null) return false;

            float x, y, v;
            x = ((PointF)settings[setting]).X;
            y = ((PointF)settings[setting]).Y;

            if (arg1 != null && float.TryParse(arg1, out v)) { x = v; loaded = true; }
            if (arg2 != null && float.TryParse(arg2, out v)) { y = v; loaded = true; }

            if (loaded)
                settings[setting] = new PointF(x, y);

            return loaded;
        }

        /// <summary>
        /// The exact comparisons work because the Mode setter always stores the canonical spelling
        /// from modes.
        /// </summary>
        private static string HeaderFromModel(String model)
        {
            if (Mode == "AODP")
                return AODPHeader;
            if (Mode == "None")
                return "";

            foreach (var kv in Headers)
                if (Regex.Match(model, kv.Key, RegexOptions.IgnoreCase).Success)
                    return kv.Value;
            return "";
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            DocumentName = "Etykieta " + Model;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            PrintLabelElements(e.Graphics);
            // A label is always a single page.
            e.HasMorePages = false;
        }

        private void PrintLabelElements(Graphics g)
        {
            g.PageUnit = GraphicsUnit.Millimeter;
            PrintAdjusted(g, Header, HeaderFont, Brushes.Black, HeaderRect);
            PrintAdjusted(g, Model, ModelFont, Brushes.Black, ModelRect);
            PrintAdjusted(g, SN, SNFont, Brushes.Black, SNRect);
        }

        /// <summary>
        /// Starting at the field's font, each pass measures the text and, if it is not narrower
        /// than the rectangle, drops 2 points. For an 18 pt font the limit is 9, so the sizes tried
        /// are 18, 16, 14, 12 and 10. If 10 still fails, the text is drawn at 8 pt without being
        /// measured again.
        /// </summary>
        private void PrintAdjusted(Graphics g, String text, Font font, Brush brush, RectangleF rect)
        {
            bool fits = false;
            double min = font.Size / 2.0;
            Font f = font;
            SizeF size = SizeF.Empty;

            while (!fits && f.Size > min)
            {
                size = g.MeasureString(text, f, 1000, Format);
                if (size.Width < rect.Width)
                    fits = true;
                else
                {
                    Font smaller = new Font(font.FontFamily, f.SizeInPoints - 2, font.Style);
                    // Only the intermediate fonts created here are disposed; the caller's shared
                    // font is kept.
                    if (f != font) f.Dispose();
                    f = smaller;
                }
            }
            
            // Descent correction for different font sizes
            FontFamily ff = f.FontFamily;
            // A smaller font sits lower on the bottom-aligned baseline. The rectangle is raised by
            // the difference in line height scaled by the family's descent share of the em, plus
            // 0.025 per point of shrink.
            int em = ff.GetCellDescent(f.Style);
            int eh = ff.GetEmHeight(f.Style);
            double dt = font.SizeInPoints - f.SizeInPoints;
            double cdt = ((font.GetHeight(g) - f.GetHeight(g)) * em / eh) + (dt * 0.025);

            // X correction for centering
            double cdx = dt * 0.0625;
            RectangleF rf = new RectangleF((float)(rect.X + cdx), (float)(rect.Y - cdt), rect.Width, rect.Height);
            
            g.DrawString(text, f, brush, rf, Format);
            if (f != font) f.Dispose();
        }

        /*
         *  TEST METHODS
         */

        public void DebugPrint(string filename)
        {
            // The debug drawing uses PageScale 10 with millimetre units, as the print does, so the
            // fields and their text line up at ten times their size.
            Bitmap bmp = new Bitmap(10000, 2000);
            Graphics g = Graphics.FromImage(bmp);
            g.PageScale = 10f;
            g.PageUnit = GraphicsUnit.Millimeter;
            DebugBackground(g);
            PrintLabelElements(g);
            // The image shows a black 200 by 50 mm label area with the three fields filled in
            // wheat beneath their text.
            bmp.Save(filename);
            g.Dispose();
            bmp.Dispose();
        }

        private void DebugBackground(Graphics g)
        {
            g.FillRectangle(Brushes.Black, 0, 0, 200, 50);
            g.FillRectangle(Brushes.Wheat, HeaderRect);
            g.FillRectangle(Brushes.Wheat, ModelRect);
            g.FillRectangle(Brushes.Wheat, SNRect);

            Font f = ModelFont;
            FontFamily ff = f.FontFamily;

            // Writes the model font's em height, ascent, descent and line spacing in design units,
            // the figures the descent correction uses.
            Console.WriteLine("eh: {0}; ad: {1}; cd: {2}; ls: {3}",
                ff.GetEmHeight(f.Style), ff.GetCellAscent(f.Style), ff.GetCellDescent(f.Style), ff.GetLineSpacing(f.Style));

            Pen p = new Pen(Color.DarkGreen, 0.02f);

            // Draws green guide lines inside the model field from 1 mm above its bottom to 5 mm
            // below its top, 0.05 mm apart; for the 8 mm field that is 40 lines, each starting 0.1
            // mm further right.
            for (float y = ModelRect.Bottom - 1, x = ModelRect.Left + 0.5f; y > ModelRect.Y + 5; y -= 0.05f, x += 0.1f)
            {
                g.DrawLine(p, x, y, ModelRect.Right - 60, y);
                g.DrawLine(p, x, y, x, ModelRect.Top + 1);
            }
        }

    }
}
