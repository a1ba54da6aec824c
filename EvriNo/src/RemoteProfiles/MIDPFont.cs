/*
 * A serializable font description made of four enum choices: face, size, style and weight. The
 * copy constructor copies all four from another instance; because they are enums, later edits to
 * one instance do not affect the other, and a null argument throws NullReferenceException. The
 * property setters accept any value of the enum type without checks, including numbers cast to it
 * that match no named member.
 */
using System;

namespace EvriNo.RemoteProfiles
{
    [Serializable]
    public class MIDPFont
    {
        #region Vars
        private MIDPFontFace face;
        private MIDPFontSize size;
        private MIDPFontStyle style;
        private MIDPFontWeight weight;
        #endregion

        #region Public

        #region Constructors
        public MIDPFont(MIDPFontFace fontFace, MIDPFontSize fontSize, MIDPFontStyle fontStyle, MIDPFontWeight fontWeight)
        {
            this.face = fontFace;
            this.size = fontSize;
            this.style = fontStyle;
            this.weight = fontWeight;
        }

        public MIDPFont(MIDPFont obj)
        {
            this.face = obj.Face;
            this.size = obj.Size;
            this.style = obj.Style;
            this.weight = obj.Weight;
        }
        #endregion

        #region Props
        public MIDPFontFace Face
        {
            get { return face; }
            set { this.face = value; }
        }

        public MIDPFontSize Size
        {
            get { return size; }
            set { size = value; }
        }

        public MIDPFontStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        public MIDPFontWeight Weight
        {
            get { return weight; }
            set { weight = value; }
        }

        #endregion

        #endregion
    }
}
