/*
 * Backs a print-layout designer. Cls_Property is bound to a property grid and mirrors the PrnLabel
 * held in ObjCurrent. Its editable layout, design and font setters write the new value onto that
 * label, then call the inherited Savedetails, which copies the whole label into a ClsPrintsave
 * record and saves it. The printmode setter loads the draft-font table and uses reflection to
 * change which properties the grid shows. StringListConverter and StringListConverter1 fill the
 * font-name and size drop-downs from static fields, and MyColorEditor opens a ColorDialog for the
 * colour entry. Set Intprofile and printmode before assigning ObjCurrent, because loading a label
 * already triggers saves that use them.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Drawing.Printing;
using CalleriaSoft.Common;
using DotMatrix;
using PrjPrinter.Resources;
using System.ComponentModel;
using System.Reflection;

namespace PrjPrinter
{
    /// <summary>
    /// Reads the draft-font table and turns a PrnLabel's layout, font and colour settings into a
    /// saved print-detail row.
    /// </summary>
    class PrintProfile
    {
        static PrintProfile instance;
        /// <summary>
        /// One record object per instance, reused by every Savedetails call, so each save
        /// overwrites the previous call's fields before SavePrintDetailsData runs.
        /// </summary>
        ClsPrintsave ObjPrint = new ClsPrintsave();
        /// <summary>
        /// Builds a new PrintProfile on each call and stores it in the static field, replacing what
        /// it held; two calls give two separate objects, each with its own ObjPrint.
        /// </summary>
        public static PrintProfile Instance()
        {
            instance = new PrintProfile();
            return instance;
        }
        /// <summary>
        /// Returns the draft-font rows for the printer type chosen in the Options table. If either
        /// query throws, the error is logged under the name UpdateDraftFont and null is returned.
        /// </summary>
        public DataTable getDraftFont()
        {
            try
            {
                // The printer type comes from the IsStockAffect column of the Options row named
                // DraftFont, with "N" passed to GetValue as the fallback value.
                string Prntype = new DatabaseUtil().GetValue("select IsStockAffect from Options where optname='DraftFont'", "N", false).ToString();
                // Single quotes in the type are doubled so the value stays one SQL string literal;
                // pdf_FontName is the column StringListConverter reads for the dot-matrix font
                // list.
                DataTable Pritingtable = new DatabaseUtil().ExecuteQuery("Select [pdf_FontName], [pdf_OpenFontCmd], [pdf_OpenFontFunc], [pdf_CloseFontCmd], [pdf_CloseFontFunc], [pdf_PrinterType]  from prePrint_DraftFont where [pdf_PrinterType]='" + Prntype.Replace("'", "''") + "'", false);
                return Pritingtable;
            }
            catch (Exception ex)
            {
                CommonUtil.WriteErrorLog("UpdateDraftFont", ex.Message.ToString());
                return null;
            }

        }
        /// <summary>
        /// Copies the label's persisted settings into ObjPrint and saves them as one print-detail
        /// row for profileid. Sender must be a PrnLabel, because the as-cast gives null otherwise
        /// and the first member access throws.
        /// </summary>
        public void Savedetails(object sender, int profileid, printmode prnmode)
        {
            PrnLabel prnlbl = sender as PrnLabel;
            ObjPrint.IntPPD_ProfileID = profileid;
            // A Label stores a field name built from its ID, so ID 7 gives "Text7", and its text
            // becomes the field value further down. Every other type uses its text as the field
            // name and saves an empty field value.
            if (prnlbl.FieldType == "Label")
            {
                ObjPrint.StrPPD_FieldName = "Text" + prnlbl.ID;
            }
            else
            {
                ObjPrint.StrPPD_FieldName = prnlbl.Text;
            }
            ObjPrint.IntPPD_FieldIndex = prnlbl.ID;
            ObjPrint.StrPPD_FieldType = prnlbl.FieldType;
            // Alignment string, view-only flag and word conversion are saved as empty or 0
            // whatever the label holds.
            ObjPrint.StrPPD_FieldAlaingMent = "";
            ObjPrint.IntPPD_ViewOnly = 0;
            // Left and Top go through ToString and float.Parse, so the stored position is the
            // control's pixel position, not the millimetre value shown in the grid.
            ObjPrint.DblPPD_Xpos = float.Parse(prnlbl.Left.ToString());
            ObjPrint.DblPPD_YPos = float.Parse(prnlbl.Top.ToString());
            ObjPrint.IntPPD_Section = prnlbl.Section;
            // In both dot-matrix modes the chosen printer font name is stored when one is set;
            // otherwise the label's Windows font name is stored.
            if (prnmode == printmode.DotMatrix || prnmode == printmode.DotWindows)
            {
                if (prnlbl.DotMatrixfnt != null)
                {
                    ObjPrint.StrPPD_FontName = prnlbl.DotMatrixfnt.ToString();
                }
                else
                {
                    ObjPrint.StrPPD_FontName = prnlbl.Font.Name.ToString();
                }
            }
            else
            {
                ObjPrint.StrPPD_FontName = prnlbl.Font.Name.ToString();
            }
            // Size and style flags are saved in every mode, even though the grid hides them in
            // DotMatrix.
            ObjPrint.DblPPD_FontSize = float.Parse(prnlbl.Font.Size.ToString());
            ObjPrint.IntPPD_FontBold = prnlbl.Font.Bold == true ? 1 : 0;
            ObjPrint.IntPPD_FontIntalic = prnlbl.Font.Italic == true ? 1 : 0;
            ObjPrint.IntPPD_FontUnderLine = prnlbl.Font.Underline == true ? 1 : 0;
            ObjPrint.IntPPD_WordConvert = 0;
            ObjPrint.StrPPD_SkipPrint = prnlbl.SkipPrint;
            ObjPrint.IntPPD_FntSpace = prnlbl.FrontSpace;
            ObjPrint.BlnwrdDrop = prnlbl.WordDrop;
            ObjPrint.Blntotal = prnlbl.GroupTotal;
            ObjPrint.IntPpd_ParentId = prnlbl.ParentID;
            // The text length holds a different value per type: width for a horizontal line,
            // height for a vertical line, height for a box or summary (whose width and query id
            // are stored separately), and character length for everything else.
            if (prnlbl.FieldType == "Horizontal Line")
            {
                ObjPrint.IntPPD_textlengh = prnlbl.Width;
            }
            else if (prnlbl.FieldType == "Vertical Line")
            {
                ObjPrint.IntPPD_textlengh = prnlbl.Height;
            }
            else if (prnlbl.FieldType == "Box" || prnlbl.FieldType == "Summary")
            {
                ObjPrint.IntPPD_textlengh = prnlbl.Height;
                ObjPrint.IntPPD_width = prnlbl.Width;
                ObjPrint.IntPPD_QryID = prnlbl.QryID;
            }
            else
            {
                // A text field with Length 0 is saved with length 10.
                ObjPrint.IntPPD_textlengh = (prnlbl.Length == 0) ? 10 : prnlbl.Length;
            }
            ObjPrint.IntPPD_decimalformat = prnlbl.NumFormat;
            if (prnlbl.FieldType == "Label")
            {
                ObjPrint.StrPPD_FieldValue = prnlbl.Text;
            }
            else
            {
                ObjPrint.StrPPD_FieldValue = "";
            }
            // Only a Summary keeps its query id; a Box had QryID copied above, but it is reset to
            // 0 here.
            if (prnlbl.FieldType != "Summary")
            {
                ObjPrint.IntPPD_QryID = 0;
            }
            // Alignment codes are 1 for left, 2 for right and 3 for centre; any other
            // ContentAlignment stays 1.
            ObjPrint.IntPPD_Textalign = 1;
            if (prnlbl.TextAlign == ContentAlignment.MiddleRight)
            {
                ObjPrint.IntPPD_Textalign = 2;
                // For right alignment outside DotWindows with no front space, the stored X moves
                // by Length*6 from Left, so Left 50 and Length 12 store 122. In DotWindows, or
                // when FrontSpace is not 0, the left position is kept.
                if (StringListConverter.prntmode != "DotWindows" && prnlbl.FrontSpace == 0)
                {
                    ObjPrint.DblPPD_Xpos = float.Parse((prnlbl.Left + (prnlbl.Length * 6)).ToString());
                }
            }
            else if (prnlbl.TextAlign == ContentAlignment.MiddleLeft)
            {
                ObjPrint.IntPPD_Textalign = 1;
            }
            else if (prnlbl.TextAlign == ContentAlignment.MiddleCenter)
            {
                ObjPrint.IntPPD_Textalign = 3;
            }
            // Labels and fields save their text colour, while boxes, lines and summaries save
            // their fill colour, written as the ARGB integer in decimal.
            if (prnlbl.FieldType == "Label" || prnlbl.FieldType == "Field")
            {
                ObjPrint.strPPD_Colorcode = prnlbl.ForeColor.ToArgb().ToString();
            }
            else
            {
                ObjPrint.strPPD_Colorcode = prnlbl.BackColor.ToArgb().ToString();
            }
            // The background image is passed across as the label holds it, and may be null.
            ObjPrint.PPD_ImageData = prnlbl.BKimage;
            // The save runs before ID and Name are read back, so whatever field index the save
            // leaves in ObjPrint becomes the label's ID and control Name.
            ObjPrint.SavePrintDetailsData();
            prnlbl.ID = ObjPrint.IntPPD_FieldIndex;
            prnlbl.Name = ObjPrint.IntPPD_FieldIndex.ToString();
        }
    }
    /// <summary>
    /// Property-grid model of the selected label: each field mirrors one PrnLabel setting, and most
    /// editable setters write the change to ObjCurrent and save it through Savedetails.
    /// </summary>
    class Cls_Property : PrintProfile
    {
        double _IntXpos;
        double _IntYpos;
        int _Intwidth;
        int _IntHeight;
        int _IntFrontSpace;
        int _Intmanualsapace;
        int _Intprofile;
        string _StrPrintName;

        int _IntchrLenght;
        string _SkipPrint;
        bool _Grouptotal;
        bool _worddrop;
        DrinkDoses _cnttextalign;
        PrnLabel _ObjCurrent;
        string _inputtext;
        Controltype _Cnttype;
        printmode _printmode;
        int _decimalvalue;
        /// <summary>
        /// While false, GetFontStyle returns at once; the ObjCurrent setter clears it so that
        /// loading a label's font values one by one does not rebuild and save the font after each
        /// step.
        /// </summary>
        bool Fntload = true;
        /// <summary>
        /// Chosen font name; empty means the FntName getter falls back to
        /// StringListConverter.defaultFnt.
        /// </summary>
        string userFnt;
        string _FontSize;
        Color _FColor;
        bool _Bold;
        bool _UnderLine;
        bool _Italic;

        /// <summary>
        /// Shown read-only and set only in millimetres from ObjCurrent; assigning it neither moves
        /// the label nor saves.
        /// </summary>
        [Description("Field Xpos"), Category("Layout"), DisplayName("XPos"), Browsable(true)]
        [ReadOnly(true)]
        public double IntXpos
        {
            get
            {
                return _IntXpos;
            }
            set
            {
                if (_IntXpos != value)
                {
                    _IntXpos = value;
                }
            }
        }
        [ReadOnly(true), Browsable(true), Description("Field Ypos"), DisplayName("YPos"), Category("Layout")]
        public double IntYpos
        {
            get
            {
                return _IntYpos;
            }
            set
            {
                if (_IntYpos != value)
                {
                    _IntYpos = value;
                }
            }
        }
        /// <summary>
        /// Read-only in the grid, but assigning a different value in code resizes the label and
        /// saves, which also happens while ObjCurrent loads a label.
        /// </summary>
        [Category("Layout"), ReadOnly(true), Browsable(true), DisplayName("Width"), Description("Width")]
        public int Intwidth
        {
            get
            {
                return _Intwidth;
            }
            set
            {
                if (_Intwidth != value)
                {
                    _Intwidth = value;
                    if (ObjCurrent != null)
                    {
                        ObjCurrent.Width = Intwidth;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        [DisplayName("Height"), Category("Layout"), ReadOnly(true), Browsable(true)]
        public int IntHeight
        {
            get
            {
                return _IntHeight;
            }
            set
            {
                if (_IntHeight != value)
                {
                    _IntHeight = value;
                    if (ObjCurrent != null)
                    {
                        ObjCurrent.Height = IntHeight;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        /// <summary>
        /// Starts browsable, but the printmode setter shows it only in DotMatrix mode when
        /// Intmanualsapace is 1.
        /// </summary>
        [Browsable(true), Category("Layout"), ReadOnly(false), DisplayName("Front Space")]
        public int IntFrontSpace
        {
            get
            {
                return _IntFrontSpace;
            }
            set
            {
                if (_IntFrontSpace != value)
                {
                    _IntFrontSpace = value;
                    if (ObjCurrent != null)
                    {
                        ObjCurrent.FrontSpace = IntFrontSpace;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        /// <summary>
        /// Must be 1 before printmode is assigned for Front Space to appear; changing it later has
        /// no effect on the grid until printmode is set again.
        /// </summary>
        [Browsable(false)]
        public int Intmanualsapace
        {
            get
            {
                return _Intmanualsapace;
            }
            set
            {
                if (_Intmanualsapace != value)
                {
                    _Intmanualsapace = value;
                }
            }
        }
        /// <summary>
        /// Profile id passed to every Savedetails call made by the setters.
        /// </summary>
        [Browsable(false)]
        public int Intprofile
        {
            get
            {
                return _Intprofile;
            }
            set
            {
                if (_Intprofile != value)
                {
                    _Intprofile = value;
                }
            }
        }
        /// <summary>
        /// Also published to StringListConverter.PrinterName, from which the DotWindows font list
        /// is read.
        /// </summary>
        [Browsable(false)]
        public string StrPrintName
        {
            get
            {
                return _StrPrintName;
            }
            set
            {
                if (_StrPrintName != value)
                {
                    _StrPrintName = value;
                    StringListConverter.PrinterName = value;
                }
            }
        }
        /// <summary>
        /// For text types, setting the length also sets the width to ten times it, so 15 characters
        /// give width 150. Boxes, summaries and lines keep their width.
        /// </summary>
        [Category("Layout"), DisplayName("Max Length"), ReadOnly(false), Browsable(true)]
        public int IntchrLenght
        {
            get
            {
                return _IntchrLenght;
            }
            set
            {
                if (_IntchrLenght != value)
                {
                    _IntchrLenght = value;
                    if (ObjCurrent != null)
                    {
                        ObjCurrent.Length = IntchrLenght;
                        if (ObjCurrent.FieldType != "Box" && ObjCurrent.FieldType != "Summary" && ObjCurrent.FieldType != "Vertical Line" && ObjCurrent.FieldType != "Horizontal Line")
                            ObjCurrent.Width = (ObjCurrent.Length * 10);
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        [Category("Layout"), Browsable(true), DisplayName("Skip Print"), ReadOnly(false)]
        public string StrSkipPrint
        {
            get
            {
                return _SkipPrint;
            }
            set
            {
                if (_SkipPrint != value)
                {
                    _SkipPrint = value;
                    if (ObjCurrent != null)
                    {

                        ObjCurrent.SkipPrint = _SkipPrint;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        /// <summary>
        /// Like the other design flags, it is copied to the label and saved only when the value
        /// actually changes and a label is selected.
        /// </summary>
        [Browsable(true), DisplayName("GroupTotal"), Description("GroupTotal"), Category("Design"), ReadOnly(false)]
        public bool GroupTotal
        {
            get
            {
                return _Grouptotal;
            }
            set
            {
                if (_Grouptotal != value)
                {
                    _Grouptotal = value;
                    if (ObjCurrent != null)
                    {

                        ObjCurrent.GroupTotal = _Grouptotal;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        [Browsable(true), Description("Font"), ReadOnly(false), DisplayName("WordDrop"), Category("Design")]
        public bool worddrop
        {
            get
            {
                return _worddrop;
            }
            set
            {
                if (_worddrop != value)
                {
                    _worddrop = value;
                    if (ObjCurrent != null)
                    {

                        ObjCurrent.WordDrop = worddrop;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        /// <summary>
        /// This setter has no change check and no null check. Each assignment of Right, Left or
        /// Center sets ObjCurrent's alignment and saves, so ObjCurrent must be set; any other
        /// DrinkDoses value only stores the field.
        /// </summary>
        [Description("TextAlign"), Browsable(true), DisplayName("TextAlign"), ReadOnly(false)]
        public DrinkDoses cnttextalign
        {
            get
            {
                return _cnttextalign;
            }
            set
            {
                _cnttextalign = value;
                if (cnttextalign == DrinkDoses.Right)
                {
                    ObjCurrent.TextAlign = ContentAlignment.MiddleRight;
                    Savedetails(ObjCurrent, Intprofile, printmode);
                }
                else if (cnttextalign == DrinkDoses.Left)
                {
                    ObjCurrent.TextAlign = ContentAlignment.MiddleLeft;
                    Savedetails(ObjCurrent, Intprofile, printmode);
                }
                else if (cnttextalign == DrinkDoses.Center)
                {
                    ObjCurrent.TextAlign = ContentAlignment.MiddleCenter;
                    Savedetails(ObjCurrent, Intprofile, printmode);
                }
            }
        }
        /// <summary>
        /// Scales a pixel count by 0.2646, so 100 gives 26.46; it feeds only the read-only XPos and
        /// YPos values.
        /// </summary>
        public double GetMMValue(double PixelValue)
        {

            double value = 0.2646;
            return PixelValue * value;

        }
        /// <summary>
        /// Assigning a label loads all its settings into the grid properties. Because ObjCurrent is
        /// already set, each loaded value that differs from the previous one passes through its
        /// setter and can save the label again.
        /// </summary>
        [Category("Design"), Browsable(false)]
        public PrnLabel ObjCurrent
        {
            get
            {
                return _ObjCurrent;
            }
            set
            {
                _ObjCurrent = value;
                if (_ObjCurrent != null)
                {
                    // Font values load with Fntload false, so GetFontStyle is skipped. In the
                    // dot-matrix modes the FntName setter still saves, since only GetFontStyle
                    // checks the flag.
                    Fntload = false;
                    Bold = value.Font.Bold;
                    Italic = value.Font.Italic;
                    UnderLine = value.Font.Underline;
                    FontSize = value.Font.Size.ToString();
                    IntXpos = GetMMValue(value.Left);
                    IntYpos = GetMMValue(value.Top);
                    Intwidth = value.Width;
                    IntHeight = value.Height;
                    IntchrLenght = value.Length;
                    this.decimalvalue = value.NumFormat;
                    this.Inputtext = value.Text;
                    this.StrSkipPrint = value.SkipPrint;
                    this.IntFrontSpace = value.FrontSpace;
                    // Boxes and lines keep their colour in BackColor; every other type, Summary
                    // included, shows ForeColor.
                    if (value.FieldType == "Box" || value.FieldType == "Vertical Line" || value.FieldType == "Horizontal Line")
                    {
                        FColor = value.BackColor;
                    }
                    else
                    {
                        FColor = value.ForeColor;
                    }
                    if (this.printmode == PrjPrinter.printmode.DotMatrix || this.printmode == PrjPrinter.printmode.DotWindows)
                    {
                        if (value.DotMatrixfnt != null)
                        {
                            FntName = value.DotMatrixfnt.ToString();
                        }
                        else
                        {
                            // An empty name is stored as is, and the FntName getter then reports
                            // defaultFnt in its place.
                            FntName = "";
                        }
                    }
                    else
                    {
                        FntName = value.Font.Name;
                    }
                    // The flag is restored without calling GetFontStyle, so the label's font is
                    // not rebuilt from the loaded values here.
                    Fntload = true;
                    worddrop = value.WordDrop;
                    GroupTotal = value.GroupTotal;
                    // Only a Field maps to Controltype.Label, which makes Input editable; Labels
                    // and all other types get InputBox and a read-only Input.
                    if (value.FieldType == "Field")
                    {
                        Cnttype = Controltype.Label;
                    }
                    else
                    {
                        Cnttype = Controltype.InputBox;
                    }
                    // Any alignment other than these three leaves cnttextalign unchanged and saves
                    // nothing.
                    if (value.TextAlign == ContentAlignment.MiddleRight)
                    {
                        cnttextalign = DrinkDoses.Right;
                    }
                    else if (value.TextAlign == ContentAlignment.MiddleLeft)
                    {
                        cnttextalign = DrinkDoses.Left;
                    }
                    else if (value.TextAlign == ContentAlignment.MiddleCenter)
                    {
                        cnttextalign = DrinkDoses.Center;
                    }
                }
            }
        }
        /// <summary>
        /// Editing the text writes it to the label and saves; whether the grid allows editing
        /// depends on the ReadOnly flag that Cnttype switches.
        /// </summary>
        [Browsable(true), DisplayName("Input"), Description("Input"), Category("Design"), Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor)), ReadOnly(false)]
        public string Inputtext
        {
            get
            {
                return _inputtext;
            }
            set
            {
                if (_inputtext != value)
                {
                    _inputtext = value;
                    if (ObjCurrent != null)
                    {
                        ObjCurrent.Text = value;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        [ReadOnly(true), Browsable(true), DisplayName("Type"), Description("Type"), Category("Design")]
        public Controltype Cnttype
        {
            get
            {
                return _Cnttype;
            }
            set
            {
                _Cnttype = value;
                // Sets the private isReadOnly field of the ReadOnlyAttribute that TypeDescriptor
                // returns for Inputtext. A grid that reads that attribute afterwards shows Input
                // as editable only for Controltype.Label.
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(GetType())["Inputtext"];
                ReadOnlyAttribute attribute = (ReadOnlyAttribute)descriptor.Attributes[typeof(ReadOnlyAttribute)];
                FieldInfo fieldToChange = attribute.GetType().GetField("isReadOnly", System.Reflection.BindingFlags.NonPublic | BindingFlags.Instance);
                if (Cnttype == Controltype.Label)
                {
                    fieldToChange.SetValue(attribute, false);
                }
                else
                {
                    fieldToChange.SetValue(attribute, true);
                }
            }
        }
        [Browsable(false), ReadOnly(true)]
        public printmode printmode
        {
            get
            {
                return _printmode;
            }
            set
            {
                // The mode is published as a string, which StringListConverter compares with
                // "DotWindows" and "DotMatrix". The draft-font table is queried again on each
                // assignment, and DraftFont becomes null if that query fails.
                _printmode = value;
                StringListConverter.prntmode = value.ToString();
                StringListConverter.DraftFont = getDraftFont();
                // Each block below fetches the BrowsableAttribute of one property and sets its
                // private field, found by name with IgnoreCase, to show or hide that property in
                // the grid.
                PropertyDescriptor descripManualFrntSpc = TypeDescriptor.GetProperties(GetType())["IntFrontSpace"];
                BrowsableAttribute attrManualFrntSpc = (BrowsableAttribute)descripManualFrntSpc.Attributes[typeof(BrowsableAttribute)];
                FieldInfo fldManualFrntSpc = attrManualFrntSpc.GetType().GetField("Browsable", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                if (this.printmode == printmode.DotMatrix && Intmanualsapace == 1)
                    fldManualFrntSpc.SetValue(attrManualFrntSpc, true);
                else
                    fldManualFrntSpc.SetValue(attrManualFrntSpc, false);

                PropertyDescriptor descrip = TypeDescriptor.GetProperties(GetType())["FontSize"];
                BrowsableAttribute attr = (BrowsableAttribute)descrip.Attributes[typeof(BrowsableAttribute)];
                FieldInfo fld = attr.GetType().GetField("Browsable", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                // In DotMatrix the size, bold, underline and italic entries are hidden; in every
                // other mode they are shown.
                if (this.printmode == printmode.DotMatrix)
                    fld.SetValue(attr, false);
                else
                    fld.SetValue(attr, true);


                PropertyDescriptor boldstyle = TypeDescriptor.GetProperties(GetType())["Bold"];
                BrowsableAttribute attrboldstyle = (BrowsableAttribute)boldstyle.Attributes[typeof(BrowsableAttribute)];
                FieldInfo fldboldstyle = attrboldstyle.GetType().GetField("Browsable", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                if (this.printmode == printmode.DotMatrix)
                    fldboldstyle.SetValue(attrboldstyle, false);
                else
                    fldboldstyle.SetValue(attrboldstyle, true);

                PropertyDescriptor underlinestyle = TypeDescriptor.GetProperties(GetType())["UnderLine"];
                BrowsableAttribute attrunderlinestyle = (BrowsableAttribute)underlinestyle.Attributes[typeof(BrowsableAttribute)];
                FieldInfo fldunderlinestyle = attrunderlinestyle.GetType().GetField("Browsable", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                if (this.printmode == printmode.DotMatrix)
                    fldunderlinestyle.SetValue(attrunderlinestyle, false);
                else
                    fldunderlinestyle.SetValue(attrunderlinestyle, true);

                PropertyDescriptor italicstyle = TypeDescriptor.GetProperties(GetType())["Italic"];
                BrowsableAttribute attritalicstyle = (BrowsableAttribute)italicstyle.Attributes[typeof(BrowsableAttribute)];
                FieldInfo fldiatliastyle = attritalicstyle.GetType().GetField("Browsable", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                if (this.printmode == printmode.DotMatrix)
                    fldiatliastyle.SetValue(attritalicstyle, false);
                else
                    fldiatliastyle.SetValue(attritalicstyle, true);

                PropertyDescriptor desfontcolor = TypeDescriptor.GetProperties(GetType())["FColor"];
                BrowsableAttribute attrfontcolor = (BrowsableAttribute)desfontcolor.Attributes[typeof(BrowsableAttribute)];
                FieldInfo fldfontcolour = attrfontcolor.GetType().GetField("Browsable", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                // Colour works the other way round: it is shown only in DotMatrix and hidden in
                // the other modes.
                if (this.printmode == printmode.DotMatrix)
                    fldfontcolour.SetValue(attrfontcolor, true);
                else
                    fldfontcolour.SetValue(attrfontcolor, false);
            }
        }
        [Browsable(true), DisplayName("Decimal value"), ReadOnly(false), Category("Layout")]
        public int decimalvalue
        {
            get
            {
                return _decimalvalue;
            }
            set
            {

                // Values above 4 are ignored and the old value stays. 4 or less, negatives
                // included, is stored, copied to NumFormat and saved.
                if (_decimalvalue != value)
                {
                    if (value <= 4)
                    {
                        _decimalvalue = value;
                        if (ObjCurrent != null)
                        {
                            ObjCurrent.NumFormat = value;
                            Savedetails(ObjCurrent, Intprofile, printmode);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The drop-down is limited to the names StringListConverter lists for the current mode.
        /// </summary>
        [Category("Font"), Description("Font"), DisplayName("Name"), TypeConverter(typeof(StringListConverter)), ReadOnly(false)]
        public string FntName
        {
            get
            {
                if (string.IsNullOrEmpty(userFnt))
                {
                    this.userFnt = StringListConverter.defaultFnt;
                }
                return userFnt;
            }
            set
            {
                if (value == null)
                    value = StringListConverter.defaultFnt;
                this.userFnt = value;
                GetFontStyle();
                if (ObjCurrent != null)
                {
                    // Only the dot-matrix modes store the name on DotMatrixfnt and save here; in
                    // other modes the name reaches the label through the Font that GetFontStyle
                    // builds.
                    if (this.printmode == printmode.DotMatrix || this.printmode == printmode.DotWindows)
                    {
                        ObjCurrent.DotMatrixfnt = FntName;
                        Savedetails(ObjCurrent, Intprofile, printmode);
                    }
                }
            }
        }
        /// <summary>
        /// Kept as a string picked from StringListConverter1's list; GetFontStyle parses it with
        /// float.Parse.
        /// </summary>
        [Category("Font"), Browsable(true), ReadOnly(false), DisplayName("Size"), DefaultValue(8), TypeConverter(typeof(StringListConverter1))]
        public string FontSize
        {
            get
            {
                return _FontSize;
            }
            set
            {
                _FontSize = value;
                GetFontStyle();
            }
        }
        [Browsable(true), DisplayName("Color"), Category("Font"), ReadOnly(false), TypeConverter(typeof(MyTypeConverter)), Editor(typeof(MyColorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Color FColor
        {
            get
            {
                return _FColor;
            }
            set
            {
                _FColor = value;
                GetFontStyle();
            }
        }
        [Category("Font"), Browsable(true), DisplayName("Bold"), ReadOnly(false), DefaultValue(false)]
        public bool Bold
        {
            get
            {
                return _Bold;
            }
            set
            {
                _Bold = value;
                GetFontStyle();
            }
        }
        [ReadOnly(false), Browsable(true), DisplayName("UnderLine"), Category("Font"), DefaultValue(false)]
        public bool UnderLine
        {
            get
            {
                return _UnderLine;
            }
            set
            {
                _UnderLine = value;
                GetFontStyle();
            }
        }
        [Category("Font"), DefaultValue(false), ReadOnly(false), Browsable(true), DisplayName("Italic")]
        public bool Italic
        {
            get
            {
                return _Italic;
            }
            set
            {
                _Italic = value;
                GetFontStyle();
            }
        }

        /// <summary>
        /// Writes the shared font-name list, though GetStandardValuesSupported rebuilds that list
        /// each time it runs.
        /// </summary>
        [Browsable(false)]
        public string[] AvailableUserList
        {
            set
            {
                StringListConverter.value = value;
            }
        }
        [Browsable(false)]
        public string[] AvailableUsersize
        {
            set
            {
                StringListConverter1.value = value;
            }
        }
        /// <summary>
        /// Rebuilds the label's font from FntName, FontSize and the three style flags, applies the
        /// colour by field type and saves. It does nothing while Fntload is false.
        /// </summary>
        public void GetFontStyle()
        {
            if (!Fntload)
                return;
            // A size of 0 falls back to 10, so "0" gives a 10-point font while "12" gives 12
            // points.
            Font f = new Font(FntName, (float.Parse(FontSize) == 0) ? 10 : float.Parse(FontSize));
            // Seven of the eight flag combinations are listed; with none set, the font keeps the
            // regular style it was created with.
            if (Bold & Italic & UnderLine)
            {
                f = new Font(f, FontStyle.Bold | FontStyle.Italic | FontStyle.Underline);
            }
            else if (!Bold & Italic & UnderLine)
            {
                f = new Font(f, FontStyle.Italic | FontStyle.Underline);
            }
            else if (Bold & !Italic & UnderLine)
            {
                f = new Font(f, FontStyle.Bold | FontStyle.Underline);
            }
            else if (Bold & Italic & !UnderLine)
            {
                f = new Font(f, FontStyle.Bold | FontStyle.Italic);
            }
            else if (!Bold & !Italic & UnderLine)
            {
                f = new Font(f, FontStyle.Underline);
            }
            else if (Bold & !Italic & !UnderLine)
            {
                f = new Font(f, FontStyle.Bold);
            }
            else if (!Bold & !UnderLine & Italic)
            {
                f = new Font(f, FontStyle.Italic);
            }
            if (ObjCurrent != null)
            {
                ObjCurrent.Font = f;
                // Colour goes to BackColor for a box, to both colours with no border for a line,
                // and to ForeColor for other types. A Summary keeps its colours but still gets the
                // font and a save.
                if (ObjCurrent.FieldType == "Box")
                {
                    ObjCurrent.BackColor = FColor;
                }
                else if (ObjCurrent.FieldType == "Vertical Line" || ObjCurrent.FieldType == "Horizontal Line")
                {
                    ObjCurrent.BackColor = FColor;
                    ObjCurrent.ForeColor = FColor;
                    ObjCurrent.BorderStyle = BorderStyle.None;
                }
                else if (ObjCurrent.FieldType != "Summary")
                {
                    ObjCurrent.ForeColor = FColor;
                }
                Savedetails(ObjCurrent, Intprofile, printmode);
            }
        }
    }
    /// <summary>
    /// Font-name list for the grid, kept in static fields shared by every Cls_Property, so the last
    /// mode, printer name and draft-font table set by any instance decide the list.
    /// </summary>
    public sealed class StringListConverter : StringConverter
    {
        public static string[] value;
        public static string PrinterName;
        public static DataTable DraftFont;
        public static string defaultFnt = "";
        public static string prntmode = "";
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // DotWindows asks VBWinPrint for the fonts of PrinterName; a null result turns the
            // drop-down off, and null entries leave null slots in the list.
            if (prntmode == "DotWindows")

            {
                Array fnts = VBWinPrint.getFontList(ref PrinterName);
                if (fnts == null)
                    return false;
                value = new String[fnts.Length];
                for (int i = 0; i < fnts.Length; i++)
                {
                    if (fnts.GetValue(i) != null)
                    {
                        value[i] = fnts.GetValue(i).ToString();
                        // defaultFnt takes a name only while it is still empty, so once set it
                        // stays across later lists until DotMatrix mode overwrites it.
                        if (defaultFnt == "")
                        {
                            defaultFnt = value[i].ToString();
                        }
                    }
                }
            }
            else if (prntmode == "DotMatrix")
            {
                // DotMatrix lists the pdf_FontName of each draft-font row and sets the default to
                // Roman12cpi; DraftFont must not be null here.
                value = new String[DraftFont.Rows.Count];
                int i = 0;
                foreach (DataRow dr in DraftFont.Rows)
                {
                    value[i] = dr["pdf_FontName"].ToString();
                    i++;
                }
                defaultFnt = "Roman12cpi";
            }
            else
            {
                // Other modes list the installed font families; the array is sized to all families
                // while i advances only on non-null ones, so skipped families leave trailing null
                // slots.
                using (var fonts = new System.Drawing.Text.InstalledFontCollection())
                {
                    if (fonts == null || fonts.Families.Length == 0)
                        return false;
                    value = new String[fonts.Families.Length];
                    int i = 0;
                    foreach (System.Drawing.FontFamily fontFamily in fonts.Families)
                    {
                        if (fontFamily != null)
                        {
                            value[i] = fontFamily.Name;
                            if (defaultFnt == "")
                            {
                                defaultFnt = value[i].ToString();
                            }
                            i++;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Exclusive, so the grid offers a drop-down that accepts only listed names.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
        /// <summary>
        /// Returns whatever value holds: the list built by the latest GetStandardValuesSupported
        /// call, or one set through AvailableUserList.
        /// </summary>
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(value);
        }


    }
    /// <summary>
    /// Size list for FontSize: each GetStandardValuesSupported call builds the 39 strings "6" to
    /// "44", replacing anything AvailableUsersize put in value.
    /// </summary>
    public sealed class StringListConverter1 : StringConverter
    {
        public static string[] value;
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            int i = 6;
            value = new string[39];
            for (int k = 0; k < 39; k++)
            {
                value[k] = i.ToString();
                i = i + 1;
            }
            return true;
        }
        /// <summary>
        /// Exclusive, so only these sizes can be chosen.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(value);
        }

    }

    /// <summary>
    /// Turns off the list of named standard colours that ColorConverter would otherwise offer.
    /// </summary>
    class MyTypeConverter : ColorConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }

    /// <summary>
    /// Opens a modal ColorDialog from the grid's colour entry instead of painting a swatch.
    /// </summary>
    class MyColorEditor : System.Drawing.Design.UITypeEditor
    {
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            ColorDialog colorDialog = new ColorDialog();
            // The dialog starts on the current colour; cancelling returns the old value unchanged.
            if (value is Color)
                colorDialog.Color = (Color)value;
            if (colorDialog.ShowDialog() != DialogResult.OK)
                return value;
            return colorDialog.Color;
        }
    }
}
