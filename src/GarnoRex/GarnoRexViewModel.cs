/*
 * Holds the line color and line type choices for a Tekla Structures plugin dialog, and keeps each
 * string key in step with an entry of a fixed lookup list so WPF bindings can show swatches and
 * dash patterns. The string properties carry StructuresDialog attributes that tie them to dialog
 * attributes of the same name. The Selected properties hold the matching list entry. Setting
 * either side writes the other side's backing field directly and raises change notifications for
 * both names. Empty keys become Black or Solid, and unknown keys send the field back to those
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Tekla.Structures.Dialog;

namespace GarnoRex
{
    public class GarnoRexViewModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Each entry is (key, text brush, swatch brush), and the key is the string stored in
        /// LineColor. Only Black has a visible text brush, drawn over a light gray swatch. Every
        /// other entry shows only its swatch color.
        /// </summary>
        public static readonly List<Tuple<string, Brush, Brush>> LineColorBrushes = new List<Tuple<string, Brush, Brush>>
        {
           // Key, Text (user interface), Color (user interface)         
            new Tuple<string, Brush, Brush>("Black", Brushes.Black, new SolidColorBrush(Color.FromRgb(231, 231, 231))),
            new Tuple<string, Brush, Brush>("Gray_background",Brushes.Transparent, Brushes.Black),
            new Tuple<string, Brush, Brush>("Red",Brushes.Transparent, Brushes.Red),
            new Tuple<string, Brush, Brush>("Green",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(0,255,0))),
            new Tuple<string, Brush, Brush>("Blue",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(0,0,255))),
            new Tuple<string, Brush, Brush>("Cyan",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(0,255,255))),
            new Tuple<string, Brush, Brush>("Yellow",Brushes.Transparent, Brushes.Yellow),
            new Tuple<string, Brush, Brush>("Magenta",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(255,0,255))),
            new Tuple<string, Brush, Brush>("Dark_red",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(128,64,64))),
            new Tuple<string, Brush, Brush>("Dark_green",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(0,143,0))),
            new Tuple<string, Brush, Brush>("Dark_blue",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(51,51,153))),
            new Tuple<string, Brush, Brush>("Dark_cyan",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(0,128,128))),
            new Tuple<string, Brush, Brush>("Orange",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(255,102,0))),
            new Tuple<string, Brush, Brush>("Gray90",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(150,150,150))),
            new Tuple<string, Brush, Brush>("Gray80",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(77,77,77))),
            new Tuple<string, Brush, Brush>("Gray70",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(127,127,127))),
            new Tuple<string, Brush, Brush>("Gray50",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(179,179,179))),
            new Tuple<string, Brush, Brush>("Gray30",Brushes.Transparent, new SolidColorBrush(Color.FromRgb(229,229,229)))
        };

        /// <summary>
        /// Each key maps to a pattern read as alternating dash and gap lengths. For example,
        /// Mark_dot {7, 4, 4, 4} gives a dash of 7, a gap of 4, a dash of 4 and a gap of 4, then
        /// repeats.
        /// </summary>
        public static readonly List<KeyValuePair<string, DoubleCollection>> LineTypeList = new List<KeyValuePair<string, DoubleCollection>>
        {
            // Key, Line type         
            new KeyValuePair<string, DoubleCollection>("Solid", new DoubleCollection(new List<double> { 0 })),
            new KeyValuePair<string, DoubleCollection>("Dash", new DoubleCollection(new List<double> { 3, 3 })),
            new KeyValuePair<string, DoubleCollection>("Dots", new DoubleCollection(new List<double> { 4, 4 })),
            new KeyValuePair<string, DoubleCollection>("Mark", new DoubleCollection(new List<double> { 7, 7 })),
            new KeyValuePair<string, DoubleCollection>("Mark_dot", new DoubleCollection(new List<double> { 7, 4, 4, 4 })),
            new KeyValuePair<string, DoubleCollection>("Dashes",  new DoubleCollection(new List<double> { 2, 2 })),
            new KeyValuePair<string, DoubleCollection>("Long_dashes", new DoubleCollection(new List<double> { 4, 4 ,2,3,2,4})),
            new KeyValuePair<string, DoubleCollection>("Dot_dash", new DoubleCollection(new List<double> { 6, 3, 3, 3 }))
        };

        private string _lineColor;
        
        /// <summary>
        /// The attribute ties this property to the dialog attribute named LineColor, stored as a
        /// string.
        /// </summary>
        [StructuresDialog("LineColor", typeof(Tekla.Structures.Datatype.String))]
        public string LineColor
        {
            get => _lineColor;
            set
            {
                if (string.IsNullOrEmpty(value)) value = "Black"; // Default value
                _lineColor = value;

                // The field is assigned first because the lambda below reads LineColor, which must
                // already return the new key. LineColorSelected is non-null here because its field
                // starts at the first list entry. The lookup is skipped when the selected entry
                // already has this key.
                if (LineColorSelected.Item1 != value) 
                {
                    try
                    {
                      // First throws when no entry has the key, for example "Purple". The catch
                      // then sets the field back to "Black" and leaves the selected entry as it
                      // was, and LineColor is still announced below.
                      _lineColorSelected = LineColorBrushes.First(a => a.Item1 == LineColor);
                      OnPropertyChanged("LineColorSelected");
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                        if (LineColor != "Black") // Default setting
                        {
                            _lineColor = "Black";
                        }
                    }
                }
                OnPropertyChanged("LineColor");
            }
        }

        public List<Tuple<string, Brush, Brush>> LineColors => LineColorBrushes;
        /// <summary>
        /// Starts at the Black entry, matching LineColor's default, and must be set before the
        /// first LineColor assignment, which reads its Item1.
        /// </summary>
        private Tuple<string, Brush, Brush> _lineColorSelected = LineColorBrushes.First();
        public Tuple<string, Brush, Brush> LineColorSelected
        {
            get => _lineColorSelected;
            // Writes _lineColor directly rather than through LineColor, so no lookup runs. The
            // value must not be null because Item1 is read. Both names are raised so bindings to
            // either the key or the entry refresh.
            set
            {
                _lineColorSelected = value;
                _lineColor = value.Item1;
                OnPropertyChanged("LineColorSelected");
                OnPropertyChanged("LineColor");
            }
        }

        private string _lineType;

        [StructuresDialog("LineType", typeof(Tekla.Structures.Datatype.String))]
        public string LineType
        {
            get => _lineType;
            set
            {
                if (string.IsNullOrEmpty(value)) value = "Solid"; // Default value
                _lineType = value;

                // Follows the same flow as LineColor: for a key with no entry, First throws and
                // the field reverts to "Solid". KeyValuePair is a struct, so LineTypeSelected
                // always has a value to compare against.
                if (LineTypeSelected.Key != value)  
                {
                    try
                    {
                        _lineTypeSelected = LineTypeList.First(a => a.Key == LineType);
                        OnPropertyChanged("LineTypeSelected");
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                        if (this.LineType != "Solid") // Default setting
                        {
                            _lineType = "Solid";
                        }
                    }
                }
                OnPropertyChanged("LineType");
            }
        }

        public List<KeyValuePair<string, DoubleCollection>> LineTypes => LineTypeList;
        /// <summary>
        /// Starts at the Solid entry, matching LineType's default.
        /// </summary>
        private KeyValuePair<string, DoubleCollection> _lineTypeSelected = LineTypeList.First();
        public KeyValuePair<string, DoubleCollection> LineTypeSelected
        {
            get => _lineTypeSelected;
            // Sets the key field directly and raises both names, as LineColorSelected does.
            set 
            {
                _lineTypeSelected = value;
                _lineType = value.Key;
                OnPropertyChanged("LineTypeSelected");
                OnPropertyChanged("LineType");
            }
        }

        private string _protectedString = string.Empty;

        /// <summary>
        /// Unlike the line properties, this carries no StructuresDialog attribute and does no
        /// defaulting. It only stores the value and notifies.
        /// </summary>
        public string ProtectedString
        {
            get => _protectedString;
            set
            {
                _protectedString = value;
                OnPropertyChanged("ProtectedString");
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the event to a local means the null check and the call use the same
            // delegate, even if a handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
