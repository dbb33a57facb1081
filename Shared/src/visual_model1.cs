/*
 * Keeps user-adjustable display colours, each paired with the default it started from.
 * PinColorInfo holds two colours for a pin status, and RGBLedListInfo holds one colour for an LED
 * type. Setters raise PropertyChanged only on a real change. RestoreDefault goes through those
 * setters, so views refresh only for colours that differed from their defaults.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using CommonDefLibrary;

namespace Shared {
    public class PinColorInfo : INotifyPropertyChanged {
        private PinObjStatus id;
        private string description;
        private Color color1;
        private Color color2;
        private Color default_color1;
        private Color default_color2;

        /// <summary>
        /// Copies both the current and the default colours, so the copy restores to the source's
        /// defaults. Event subscribers are not copied, so the new object starts with none.
        /// </summary>
        public PinColorInfo(PinColorInfo src) {
            this.id = src.id;
            this.description = src.description;
            this.default_color1 = src.default_color1;
            this.color1 = src.color1;
            this.default_color2 = src.default_color2;
            this.color2 = src.color2;
        }

        public PinColorInfo(PinObjStatus _id, string _description, Color _color1, Color _color2) {
            id = _id;
            description = _description;
            default_color1 = _color1;
            color1 = _color1;
            default_color2 = _color2;
            color2 = _color2;
        }

        /// <summary>
        /// Assigns through the properties, so a colour already at its default raises nothing;
        /// Color1 is reset and announced before Color2.
        /// </summary>
        public void RestoreDefault() {
            Color1 = default_color1;
            Color2 = default_color2;
        }

        public PinObjStatus ID {
            get { return id; }
        }

        public string Description {
            get { return description; }
            set {
                if (description != value) {
                    description = value;
                    Raise(PropertyChanged, "Description");
                }
            }
        }

        public Color Color1 {
            get { return color1; }
            set {
                if (color1 != value) {
                    color1 = value;
                    Raise(PropertyChanged, "Color1");
                }
            }
        }

        public Color Color2 {
            get { return color2; }
            set {
                if (color2 != value) {
                    color2 = value;
                    Raise(PropertyChanged, "Color2");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Raise(PropertyChangedEventHandler handler, string propertyName) {
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class RGBLedListInfo : INotifyPropertyChanged {
        private RGBLedType type;
        private string description;
        private Color color;
        private Color default_color;

        /// <summary>
        /// The colour starts as src's r, g and b with full opacity, while default_color comes from
        /// _def_col, so RestoreDefault can give a colour different from the one loaded. Setting
        /// Description and ColorLed through their properties raises no event here, since nothing
        /// can have subscribed yet.
        /// </summary>
        public RGBLedListInfo(RGBLedInfo src, string _descr, Color _def_col) {
            type = src.type;
            this.Description = _descr;
            default_color = _def_col;
            ColorLed = Color.FromRgb(src.r, src.g, src.b);
        }

        public void RestoreDefault() {
            ColorLed = default_color;
        }

        public RGBLedType ID {
            get { return type; }
        }

        public string Description {
            get { return description; }
            set {
                if (description != value) {
                    description = value;
                    Raise(PropertyChanged, "Description");
                }
            }
        }

        public Color ColorLed {
            get { return color; }
            set {
                if (color != value) {
                    color = value;
                    Raise(PropertyChanged, "ColorLed");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passing the handler in makes the null check and the call use the same delegate, so a
        /// detach in between causes no null call.
        /// </summary>
        private void Raise(PropertyChangedEventHandler handler, string propertyName) {
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
