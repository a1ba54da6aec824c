/*
 * A text control for a remote profile whose text can be replaced by, or combined with, data pushed
 * through SetData. The Text setter records each value twice, as the current text and as the
 * default text. SetData turns string or Int32 data into a string and, according to
 * DataSourceTextMode, writes it alone, after the default text or before it, leaving the default
 * text unchanged.
 */
using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace EvriNo.RemoteProfiles
{
	public class TextBoxDescriptor : ControlDescriptor
	{
		#region Vars
		private Color textColor;
		private MIDPFont midpFont;
		private string text;
		private string defaultText;
        private TextAlignment textAlignment;
        private DataSourceTextMode dataSourceTextMode;

		#endregion

		#region Public

        public TextBoxDescriptor()
            : base()
        {
            // The constructor writes the text field directly, so defaultText stays null until Text
            // is assigned.
            textColor = Brushes.Black.Color;
            midpFont = new MIDPFont(MIDPFontFace.Proportional, MIDPFontSize.Medium, MIDPFontStyle.Plain, MIDPFontWeight.Normal);
            textAlignment = TextAlignment.Left;
            text = "";
        }
		#region Props

		public Color TextColor
		{
			get { return textColor; }
            set { textColor = value; }
		}

		public MIDPFont Font
		{
			get { return midpFont; }
			set { midpFont = value; }
		}
		
		public string Text
		{
			get { return text; }
			set 
            { 
                text = value;
                defaultText = value;
            }
		}

        public TextBoxWrapping TextBoxWrapping { set; get; }

		public TextAlignment TextAlignment
		{
            get { return textAlignment; }
            set { textAlignment = value; }
		}

        public DataSourceTextMode DataSourceTextMode
        {
            get { return dataSourceTextMode; }
            set { dataSourceTextMode = value; }
        }

		#endregion
		
		#region Overrides

		public override void SetData(DataSourceDataWrapper data)
		{
			// Any other data type yields an empty string, so Overwrite then clears the text.
			string dataAsString = string.Empty;
			
			if (data.DataType == typeof(string))
			{
				dataAsString = data.StringData;
			}
			else if (data.DataType == typeof(Int32))
			{
				dataAsString = data.IntegerData.ToString();
			}

            switch (this.dataSourceTextMode)
            {
                case DataSourceTextMode.Overwrite:
                default:
                    this.text = dataAsString;
                    break;
                // The result is rebuilt from defaultText each time, so repeated data does not pile
                // up; for example, a default of "Vol: " followed by 7 and then 8 gives "Vol: 8",
                // and a null defaultText concatenates as empty.
                case DataSourceTextMode.Append:
                    this.text = defaultText + dataAsString;
                    break;
                case DataSourceTextMode.Prefix:
                    this.text = dataAsString + defaultText;
                    break;
            }
		}

		public override Type GetControlType()
		{
			return typeof(TextBoxDescriptor);
		}
		
		#endregion

		#endregion
	}
}
