/*
 * Lays out and creates HTML frame sets, turns CSS-style colour values into colours, and loads and
 * applies style rules while HTML is read. Frame sizes come first: CalcFrameSizes fills in each
 * frame's position and size, and it recurses into nested sets. CreateFrames then builds a child
 * Tern editor with its own HtmlWindow for each frame that has a source, and reads that frame's
 * file into it. ResizeFrames later moves those editors to the stored bounds. On the style side,
 * LoadStyle parses the buffered style text into Owner.HtsStyle. SetStyleInfoType then picks the
 * first rule that matches the current group, and ApplyStyle copies that rule's properties into the
 * group.
 */
using System;
using System.IO.Compression;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using CalvoTia.TE;

namespace CalvoTia.HT {
    internal partial class HtmlReader : HtmlImportOp {
        /// <summary>
        ///  Calculate the sizes and positions of the frames according to
        /// their relative proportions etc.
        ///</summary>
        internal bool CalcFrameSizes(HtmlEngine.ClsFrame FrameSet) {
            // Within this method, TotalHeight is the length still unassigned along the split axis:
            // height for a row set, width for a column set. RelativeHeight is the share given to
            // one frame along that axis.
            int i, xpos, ypos;
            int TotalSize = 0, TotalPercent = 0, TotalRelative = 0;
            int TotalHeight, RelativeHeight;
            HtmlEngine.ClsFrame TempFrame;
            bool IsRows;
            int AdjSize, FrameOverhead = 0;

            // Nothing is laid out for a plain frame or for an empty set, and this still counts as
            // success.
            if (FrameSet.TotalFrames == 0 || !FrameSet.IsFrameSet)
                    return true;
            if (True(FrameSet.flags & HtmlEngine.HFFLAG_BORDER))
                FrameOverhead = 0;

            // do initial calculations
            for (i = 0; i < FrameSet.TotalFrames; i++) {
                TempFrame = FrameSet.child[i];
                // if frame is relative add to sizes
                if (True(TempFrame.flags & HtmlEngine.HFFLAG_REL)) {
                    // A relative frame with no weight counts as weight 1. A bare relative entry
                    // and an explicit "1" therefore share the space equally.
                    if (TempFrame.size == 0)
                        TempFrame.size = 1;
                    TotalRelative += TempFrame.size;
                }
                // if frame has size in %, add to total %
                else if (True(TempFrame.flags & HtmlEngine.HFFLAG_PCT))
                    TotalPercent += TempFrame.size;
                // otherwise it has a fixed width/height
                else
                    TotalSize += TempFrame.size;

                // Each child first gets the full size of its set. Only the dimension along the
                // split is overwritten later, so in an 800x600 row set every row keeps the width
                // 800.
                TempFrame.width = FrameSet.width;
                TempFrame.height = FrameSet.height;
            }

            // adjust % so percent frames total 100%
            if (TotalRelative == 0 && 100 != TotalPercent && TotalPercent != 0) {
                for (i = 0; i < FrameSet.TotalFrames; i++) {
                    TempFrame = FrameSet.child[i];
                    // scale percentage frame sizes
                    if (True(TempFrame.flags & HtmlEngine.HFFLAG_PCT))
                        TempFrame.size =
                            MulDiv(TempFrame.size, 100, TotalPercent);
                }
            }

            // The set's row flag picks the axis. Rows stack top to bottom and split the height;
            // otherwise the frames sit side by side and split the width.
            IsRows = True(FrameSet.flags & HtmlEngine.HFFLAG_ROW);
            if (IsRows)
                TotalHeight = FrameSet.height;
            else
                TotalHeight = FrameSet.width;

            // first it all the nonrelative frames
            for (i = 0; i < FrameSet.TotalFrames; i++) {
                TempFrame = FrameSet.child[i];
                // Fixed-size frames are served first, so percentages and relative weights only
                // share whatever they leave over.
                if (!True(TempFrame.flags & (HtmlEngine.HFFLAG_REL | HtmlEngine.HFFLAG_PCT))) {
                    RelativeHeight =
                        TempFrame.size + FrameOverhead;
                    // A bordered set adds 4 to each fixed frame on top of its stated size.
                    if (True(FrameSet.flags & HtmlEngine.HFFLAG_BORDER))
                        RelativeHeight += 4;
                    // Each frame is clamped to the space still left, so TotalHeight never goes
                    // negative. A fixed frame that is too large gets only the remainder, and later
                    // frames get 0.
                    if (RelativeHeight > TotalHeight)
                        RelativeHeight = TotalHeight;
                    if (IsRows)
                        TempFrame.height = RelativeHeight;
                    else
                        TempFrame.width = RelativeHeight;
                    TotalHeight -= RelativeHeight;
                }
            }

            // Percentages are taken of the space left after the fixed frames, not of the whole
            // set. With 600 in total and a fixed 200, a 50% frame gets MulDiv(400, 50, 100) = 200.
            AdjSize = TotalHeight;
            // then percentage frames
            for (i = 0; i < FrameSet.TotalFrames; i++) {
                TempFrame = FrameSet.child[i];
                if (True(TempFrame.flags & HtmlEngine.HFFLAG_PCT)) {
                    RelativeHeight = MulDiv(AdjSize, TempFrame.size, 100);
                    if (RelativeHeight > TotalHeight)
                        RelativeHeight = TotalHeight;
                    if (IsRows)
                        TempFrame.height = RelativeHeight;
                    else
                        TempFrame.width = RelativeHeight;
                    TotalHeight -= RelativeHeight;
                }
            }

            // then relative frames
            if (TotalRelative > 0) {
                // The leftover space is shared by integer division per unit of weight. With 500
                // left and weights 1 and 2, AdjSize is 166, so the frames get 166 and 332. The
                // remaining 2 units are not given to any frame.
                AdjSize = (TotalHeight / TotalRelative);
                for (i = 0; i < FrameSet.TotalFrames; i++) {
                    TempFrame = FrameSet.child[i];
                    if (True(TempFrame.flags & HtmlEngine.HFFLAG_REL)) {
                        RelativeHeight =
                            AdjSize * TempFrame.size;
                        if (RelativeHeight > TotalHeight)
                            RelativeHeight = TotalHeight;
                        if (IsRows)
                            TempFrame.height = RelativeHeight;
                        else
                            TempFrame.width = RelativeHeight;
                        TotalHeight -= RelativeHeight;
                    }
                }
            }

            // set the positions of all the frames
            xpos = FrameSet.x;
            ypos = FrameSet.y;
            // Frames are placed one after another from the set's origin along the split axis. A
            // nested set is recursed into only after its own x, y, width and height are set,
            // because its children are laid out inside those values.
            for (i = 0; i < FrameSet.TotalFrames; i++) {
                TempFrame = FrameSet.child[i];
                TempFrame.x = xpos;
                TempFrame.y = ypos;
                if (IsRows)
                    ypos += TempFrame.height;
                else
                    xpos += TempFrame.width;
                if (TempFrame.IsFrameSet)
                    CalcFrameSizes(TempFrame);
            }
            return true;
        }

        /// <summary>
        /// NormalizeName:
        ///  Convert spaces and dashes to underscores in name.
        /// </summary>		
        internal bool NormalizeName(ref string name) {
            // Replaces every space and every dash with an underscore, so "left-nav bar" becomes
            // "left_nav_bar". The string is replaced through the ref parameter, and the result is
            // always true.
            int i;
            StringBuilder ItemBuf = new StringBuilder(name);

            for (i = 0; i < ItemBuf.Length; i++) {
                if (ItemBuf[i] == ' ')
                    ItemBuf[i] = '_';
                if (ItemBuf[i] == '-')
                    ItemBuf[i] = '_';
            }
            name = ItemBuf.ToString();
            return true;
        }

        /// <summary>
        /// Moves and resizes the existing frame controls to the positions and sizes held in the
        /// frame tree. It walks nested sets recursively. The values must already have been computed
        /// by CalcFrameSizes.
        /// </summary>
        internal bool ResizeFrames(HtmlEngine.ClsFrame FrameSet)
        {
            int i;
            int FrameOverhead = 0;
            HtmlEngine.ClsFrame TempFrame;

            if (True(FrameSet.flags & HtmlEngine.HFFLAG_BORDER))
                FrameOverhead = 0;

            for (i = 0; i < FrameSet.TotalFrames; i++)
            {
                TempFrame = FrameSet.child[i];
                // Empty child slots are skipped. So are frames without an htn, such as frames that
                // CreateFrames left uncreated because their source was empty.
                if (TempFrame != null)
                {
                    if (TempFrame.IsFrameSet)
                        ResizeFrames(TempFrame);
                    else if (TempFrame.htn != null)
                    {
                        ((Control)TempFrame.htn.tern).Location =
                            new Point(TempFrame.x, TempFrame.y);
                            ((Control)TempFrame.htn.tern).Size =
                            new Size(TempFrame.width - FrameOverhead,
                                TempFrame.height - FrameOverhead);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Create the frames at specified positions and sizes.
        /// </summary>
        internal bool CreateFrames(HtmlEngine.ClsFrame FrameSet)
        {
            // Builds a child Tern and an HtmlWindow for every leaf frame with a source, and reads
            // that frame's file into it. Nested sets are handled by recursion, sharing
            // Owner.FrameNo as a running counter.
            HtmlEngine.ClsFrame TempFrame;
            int i;
            int FrameOverhead = 0;
            string SourceFile;
            TextControl.StrTerField TerFields;

            if (FrameSet.TotalFrames == 0 || !FrameSet.IsFrameSet)
                return true;

            // If the document already holds more than one line of text next to the frame set,
            // Owner.UsfList records that a frame set and text were both present.
            this.tern.GetTerFields(out TerFields);
            if (TerFields.TotalLines > 1)
                Owner.UsfList |= HtmlEngine.USF_FRAMESET_AND_TEXT;

            if (True(FrameSet.flags & HtmlEngine.HFFLAG_BORDER))
                FrameOverhead = 0;

            // reset frame number when this is first frame
            if (FrameSet == Owner.frame)
                Owner.FrameNo = 0;


            // FrameNo advances once for every child slot: for leaf frames, for frames with no
            // source and for nested set entries. A nested set's entry takes its number after all
            // of that set's own children have been numbered.
            for (i = 0; i < FrameSet.TotalFrames; i++) {
                TempFrame = FrameSet.child[i];
                if (TempFrame.IsFrameSet)
                    CreateFrames(TempFrame);
                else {
                    // let script know about these name and src,
                    // which may have been assigned blank strings
                    // during error handling
                    if (TempFrame.name.Length > 0)
                        Owner.FireChildFrameName(TempFrame.name);
                    // FireChildFrameFile receives src by reference, so the handler can change the
                    // file name. The empty check below runs after that call, which lets a cleared
                    // name stop the frame from being created.
                    if (TempFrame.src.Length > 0)
                        Owner.FireChildFrameFile(ref TempFrame.src);

                    if (TempFrame.src.Length == 0) {
                        // empty source file, don't bother creating frame
                    }
                    else {
                        // if no dir specified, assume this dir
                        tern.TerGetDir(TempFrame.src, out SourceFile);
                        // A bare file name is taken as relative to the document being read. The
                        // directory that TerGetDir returns for Owner.FileName is prefixed to src.
                        // A src that already has a directory is used as it is.
                        if (SourceFile.Length == 0 && TempFrame.src.Length > 0) {
                            tern.TerGetDir(Owner.FileName, out SourceFile);
                            SourceFile +=
                                TempFrame.src;
                        }
                        else {
                            SourceFile =
                                TempFrame.src;
                        }

                        string WinPath;
                        string ClsName;
                        // Each frame gets its own editor control, sized to the frame's computed
                        // bounds and parented to this reader's Tern. In view mode the editor is
                        // made read-only.
                        var newForm = new Tern();

                        // initialize form for reading
                        newForm.FittedView = true;
                        newForm.BorderMargin = true;
                        if (Owner.HtsInViewMode())
                            newForm.ReadOnlyMode = true;

                        // set form size and bounds
                        newForm.Bounds =
                            new Rectangle(TempFrame.x, TempFrame.y,
                            TempFrame.width - FrameOverhead,
                            TempFrame.height - FrameOverhead);

                        newForm.Text = TempFrame.name;


                        // only use scrollbar if scrolling not specified
                        if (!True(TempFrame.flags & HtmlEngine.HFFLAG_NOSCROLL)
                            && True(TempFrame.src)
                            && GetFileLength(SourceFile) > FORM_SHADING)
                            newForm.VertScrollBar = true;

                        newForm.Parent = this.tern;

                        // Builds the frame's script path from the owner's path and the frame
                        // number. Owner.WinPath "top" with FrameNo 2 gives "top.frames[2]". The
                        // "{0,2}" format right-aligns the number in two characters, so 2 is
                        // written as " 2" after the class suffix.
                        WinPath = Owner.WinPath + ".frames[" + Owner.FrameNo + "]";
                        ClsName = Owner.ClassSuffix + String.Format("{0,2}", Owner.FrameNo);
                        HtmlWindow newClass = new HtmlWindow(newForm, WinPath,
                            Owner.WinPath, ClsName, Owner.ScriptObject);

                        // The new window is stored on the frame node, which is what ResizeFrames
                        // later uses to find the control.
                        TempFrame.htn = newClass;

                        // The top, parent, name, default target and active-window links are set
                        // before HtsRead. This way the frame's window is already wired into the
                        // frame hierarchy while its file is read.
                        SetFrameTop(newClass, Owner.TopHtn);
                        SetFrameParent(newClass,
                            (Owner == Owner.TopHtn) ? Owner.TopHtn : Owner);
                        newClass.HtsSetFrameName(TempFrame.name);
                        newClass.HtsSetDefaultTarget(TempFrame.target);
                        SetTopHtn(newClass, Owner.TopHtn);
                        Owner.HtsSetActiveWnd(newClass);


                        // For a frame marked as not scrolling, flag 128 is set on both the window
                        // and its editor.
                        if (True(TempFrame.flags & HtmlEngine.HFFLAG_NOSCROLL)) {
                            newClass.HtsSetFlags(true, 128);
                            newForm.TerSetFlags3(true, 128);
                        }

                        // Flag 512 is set on the editor only while the frame's file is read, and
                        // it is cleared straight after HtsRead returns.
                        newForm.TerSetFlags(true, 512);

                        // read frame
                        newClass.HtsRead(HtmlEngine.HTML_FILE, SourceFile, null, null);

                        newForm.TerSetFlags(false, 512);
                    }

                }
                Owner.FrameNo += 1;
            }
            return true;
        }

        /// <summary>
        /// ExtractColor:
        ///  Converts a string color to a Color.
        /// </summary>
        internal System.Drawing.Color ExtractColor(string str)
        {
            // cr holds the red, green and blue components in that order, and it is passed to
            // Color.FromArgb at the end of each parsing path.
            int i = 0;
            int nLen, j, k;
            int[] cr = new int[3];

            // An empty value is white. Because of this early return, the later str[0] test never
            // sees an empty string.
            if (str == "") {
                return TextControl.CLR_WHITE;
            }

            // 140 colors supported by latest browsers
            if (OurCmp(str, "aqua"))
                return ToColor(0xffff00);
            // Named colours are matched one at a time through OurCmp, and the first match returns.
            // Each hex literal is passed to ToColor with blue in the high byte: red is written
            // 0x0000ff and blue 0xff0000. A new entry must keep the same byte order as its
            // neighbours. Aqua and cyan share one value, and so do fuchsia and magenta.
            if (OurCmp(str, "black"))
                return ToColor(0);
            if (OurCmp(str, "blue"))
                return ToColor(0xff0000);
            if (OurCmp(str, "fuchsia"))
                return ToColor(0xff00ff);
            if (OurCmp(str, "gray"))
                return ToColor(0x808080);
            if (OurCmp(str, "green"))
                return ToColor(0x008000);
            if (OurCmp(str, "lime"))
                return ToColor(0x00ff00);
            if (OurCmp(str, "maroon"))
                return ToColor(0x000080);
            if (OurCmp(str, "navy"))
                return ToColor(0x800000);
            if (OurCmp(str, "olive"))
                return ToColor(0x008080);
            if (OurCmp(str, "purple"))
                return ToColor(0x800080);
            if (OurCmp(str, "red"))
                return ToColor(0x0000ff);
            if (OurCmp(str, "silver"))
                return ToColor(0xc0c0c0);
            if (OurCmp(str, "teal"))
                return ToColor(0x808000);
            if (OurCmp(str, "white"))
                return ToColor(0xffffff);
            if (OurCmp(str, "yellow"))
                return ToColor(0x00ffff);
            if (OurCmp(str, "aliceblue"))
                return ToColor(0xfff8f0);
            if (OurCmp(str, "aquamarine"))
                return ToColor(0xd4ff7f);
            if (OurCmp(str, "beige"))
                return ToColor(0xdcf5f5);
            if (OurCmp(str, "blanchedalmond"))
                return ToColor(0xcdebff);
            if (OurCmp(str, "brown"))
                return ToColor(0x2a2aa5);
            if (OurCmp(str, "cadetblue"))
                return ToColor(0xa09e5f);
            if (OurCmp(str, "chocolate"))
                return ToColor(0x1e69d2);
            if (OurCmp(str, "cornflowerblue"))
                return ToColor(0xed9564);
            if (OurCmp(str, "crimson"))
                return ToColor(0x3c14dc);
            if (OurCmp(str, "darkblue"))
                return ToColor(0x8b0000);
            if (OurCmp(str, "darkgoldenrod"))
                return ToColor(0x0b86b8);
            if (OurCmp(str, "darkgreen"))
                return ToColor(0x006400);
            if (OurCmp(str, "darkmagenta"))
                return ToColor(0x8b008b);
            if (OurCmp(str, "darkorange"))
                return ToColor(0x008cff);
            if (OurCmp(str, "darkred"))
                return ToColor(0x00008b);
            if (OurCmp(str, "darkseagreen"))
                return ToColor(0x8fbc8f);
            if (OurCmp(str, "darkslategrey"))
                return ToColor(0x4f4f2f);
            if (OurCmp(str, "darkviolet"))
                return ToColor(0xd30094);
            if (OurCmp(str, "deepskyblue"))
                return ToColor(0xffbf00);
            if (OurCmp(str, "dodgerblue"))
                return ToColor(0xff901e);
            if (OurCmp(str, "floralwhite"))
                return ToColor(0xf0faff);
            if (OurCmp(str, "gainsboro"))
                return ToColor(0xdcdcdc);
            if (OurCmp(str, "antiquewhite"))
                return ToColor(0xd7ebfa);
            if (OurCmp(str, "azure"))
                return ToColor(0xfffff0);
            if (OurCmp(str, "bisque"))
                return ToColor(0xc4e4ff);
            if (OurCmp(str, "blueviolet"))
                return ToColor(0xe22b8a);
            if (OurCmp(str, "burlywood"))
                return ToColor(0x87b8de);
            if (OurCmp(str, "chartreuse"))
                return ToColor(0x00ff7f);
            if (OurCmp(str, "coral"))
                return ToColor(0x507fff);
            if (OurCmp(str, "cornsilk"))
                return ToColor(0xdcf8ff);
            if (OurCmp(str, "cyan"))
                return ToColor(0xffff00);
            if (OurCmp(str, "darkcyan"))
                return ToColor(0x8b8b00);
            if (OurCmp(str, "darkgrey"))
                return ToColor(0xa9a9a9);
            if (OurCmp(str, "darkkhaki"))
                return ToColor(0x6bb7bd);
            if (OurCmp(str, "darkolivegreen"))
                return ToColor(0x2f6b55);
            if (OurCmp(str, "darkorchid"))
                return ToColor(0xcc3299);
            if (OurCmp(str, "darksalmon"))
                return ToColor(0x7a96e9);
            if (OurCmp(str, "darkslateblue"))
                return ToColor(0x8b3d48);
            if (OurCmp(str, "darkturquoise"))
                return ToColor(0xd1ce00);
            if (OurCmp(str, "deeppink"))
                return ToColor(0x9314ff);
            if (OurCmp(str, "dimgrey"))
                return ToColor(0x696969);
            if (OurCmp(str, "firebrick"))
                return ToColor(0x2222b2);
            if (OurCmp(str, "forestgreen"))
                return ToColor(0x228b22);
            if (OurCmp(str, "ghostwhite"))
                return ToColor(0xfff8f8);
            if (OurCmp(str, "gold"))
                return ToColor(0x00d7ff);
            if (OurCmp(str, "greenyellow"))
                return ToColor(0x2fffad);
            if (OurCmp(str, "hotpink"))
                return ToColor(0xb469ff);
            if (OurCmp(str, "indigo"))
                return ToColor(0x82004b);
            if (OurCmp(str, "khaki"))
                return ToColor(0x8ce6f0);
            if (OurCmp(str, "lavenderblush"))
                return ToColor(0xf5f0ff);
            if (OurCmp(str, "lemonchiffon"))
                return ToColor(0xcdfaff);
            if (OurCmp(str, "lightcoral"))
                return ToColor(0x8080f0);
            if (OurCmp(str, "lightgoldenrodyellow"))
                return ToColor(0xd2fafa);
            if (OurCmp(str, "lightgrey"))
                return ToColor(0xd3d3d3);
            if (OurCmp(str, "lightsalmon"))
                return ToColor(0x7aa0ff);
            if (OurCmp(str, "lightskyblue"))
                return ToColor(0xface87);
            if (OurCmp(str, "lightsteelblue"))
                return ToColor(0xdec4b0);
            if (OurCmp(str, "limegreen"))
                return ToColor(0x32cd32);
            if (OurCmp(str, "magenta"))
                return ToColor(0xff00ff);
            if (OurCmp(str, "mediumblue"))
                return ToColor(0xcd0000);
            if (OurCmp(str, "mediumpurple"))
                return ToColor(0xdb7093);
            if (OurCmp(str, "mediumslateblue"))
                return ToColor(0xee687b);
            if (OurCmp(str, "mediumturquoise"))
                return ToColor(0xccd148);
            if (OurCmp(str, "midnightblue"))
                return ToColor(0x701919);
            if (OurCmp(str, "mistyrose"))
                return ToColor(0xe1e4ff);
            if (OurCmp(str, "navajowhite"))
                return ToColor(0xaddeff);
            if (OurCmp(str, "olivedrab"))
                return ToColor(0x238e6b);
            if (OurCmp(str, "orangered"))
                return ToColor(0x0045ff);
            if (OurCmp(str, "goldenrod"))
                return ToColor(0x20a5da);
            if (OurCmp(str, "honeydew"))
                return ToColor(0xf0fff0);
            if (OurCmp(str, "indianred"))
                return ToColor(0x5c5ccd);
            if (OurCmp(str, "ivory"))
                return ToColor(0xf0ffff);
            if (OurCmp(str, "lavender"))
                return ToColor(0xfae6e6);
            if (OurCmp(str, "lawngreen"))
                return ToColor(0x00fc7c);
            if (OurCmp(str, "lightblue"))
                return ToColor(0xe6d8ad);
            if (OurCmp(str, "lightcyan"))
                return ToColor(0xffffe0);
            if (OurCmp(str, "lightgreen"))
                return ToColor(0x90ee90);
            if (OurCmp(str, "lightpink"))
                return ToColor(0xc1b6ff);
            if (OurCmp(str, "lightseagreen"))
                return ToColor(0xaab220);
            if (OurCmp(str, "lightslategrey"))
                return ToColor(0x998877);
            if (OurCmp(str, "lightyellow"))
                return ToColor(0xe0ffff);
            if (OurCmp(str, "linen"))
                return ToColor(0xe6f0fa);
            if (OurCmp(str, "mediumaquamarine"))
                return ToColor(0xaacd66);
            if (OurCmp(str, "mediumorchid"))
                return ToColor(0xd355ba);
            if (OurCmp(str, "mediumseagreen"))
                return ToColor(0x71b33c);
            if (OurCmp(str, "mediumspringgreen"))
                return ToColor(0x9afa00);
            if (OurCmp(str, "mediumvioletred"))
                return ToColor(0x8515c7);
            if (OurCmp(str, "mintcream"))
                return ToColor(0xfafff5);
            if (OurCmp(str, "moccasin"))
                return ToColor(0xb5e4ff);
            if (OurCmp(str, "oldlace"))
                return ToColor(0xe6f5fd);
            if (OurCmp(str, "orange"))
                return ToColor(0x00a5ff);
            if (OurCmp(str, "orchid"))
                return ToColor(0xd670da);
            if (OurCmp(str, "palegoldenrod"))
                return ToColor(0xaae8ee);
            if (OurCmp(str, "paleturquoise"))
                return ToColor(0xeeeeaf);
            if (OurCmp(str, "papayawhip"))
                return ToColor(0xd5efff);
            if (OurCmp(str, "peru"))
                return ToColor(0x3f85cd);
            if (OurCmp(str, "plum"))
                return ToColor(0xdda0dd);
            if (OurCmp(str, "rosybrown"))
                return ToColor(0x8f8fbc);
            if (OurCmp(str, "saddlebrown"))
                return ToColor(0x13458b);
            if (OurCmp(str, "sandybrown"))
                return ToColor(0x60a4f4);
            if (OurCmp(str, "seashell"))
                return ToColor(0xeef5ff);
            if (OurCmp(str, "skyblue"))
                return ToColor(0xebce87);
            if (OurCmp(str, "slategrey"))
                return ToColor(0x908070);
            if (OurCmp(str, "springgreen"))
                return ToColor(0x7fff00);
            if (OurCmp(str, "tan"))
                return ToColor(0x8cb4d2);
            if (OurCmp(str, "tomato"))
                return ToColor(0x4763ff);
            if (OurCmp(str, "violet"))
                return ToColor(0xee82ee);
            if (OurCmp(str, "whitesmoke"))
                return ToColor(0xf5f5f5);
            if (OurCmp(str, "palegreen"))
                return ToColor(0x98fb98);
            if (OurCmp(str, "palevioletred"))
                return ToColor(0x9370db);
            if (OurCmp(str, "peachpuff"))
                return ToColor(0xb9daff);
            if (OurCmp(str, "pink"))
                return ToColor(0xcbc0ff);
            if (OurCmp(str, "powderblue"))
                return ToColor(0xe6e0b0);
            if (OurCmp(str, "royalblue"))
                return ToColor(0xe16941);
            if (OurCmp(str, "salmon"))
                return ToColor(0x7280fa);
            if (OurCmp(str, "seagreen"))
                return ToColor(0x578b2e);
            if (OurCmp(str, "sienna"))
                return ToColor(0x2d52a0);
            if (OurCmp(str, "slateblue"))
                return ToColor(0xcd5a6a);
            if (OurCmp(str, "snow"))
                return ToColor(0xfafaff);
            if (OurCmp(str, "steelblue"))
                return ToColor(0xb48246);
            if (OurCmp(str, "thistle"))
                return ToColor(0xd8bfd8);
            if (OurCmp(str, "turquoise"))
                return ToColor(0xd0e040);
            if (OurCmp(str, "wheat"))
                return ToColor(0xb3def5);
            if (OurCmp(str, "yellowgreen"))
                return ToColor(0x32cd9a);
            // "transparent" yields the same value as "white", because no alpha channel is produced
            // here.
            if (OurCmp(str, "transparent"))
                return ToColor(0xffffff);
            // handle "rgb(" form
            if (str.Length > 3 && str[0] == 'r' && str[1] == 'g' && str[2] == 'b' && str[3] == '(') {
                // Components default to 255 before parsing, and at most the first 50 characters
                // are scanned. For "rgb(10,20,30)", the first component collects "10" and stops at
                // the comma at index 6. Parsing resumes at index 7 for "20", and then "30" ends at
                // the ')'.
                cr[0] = cr[1] = cr[2] = 255;
                i = 4;
                nLen = str.Length;
                if (nLen > 50)
                    nLen = 50;
                string buf = "";
                for (j = 0; j < 3; j++) {
                    for (k = i; k < nLen; k++) {
                        if (str[k] == ',' || str[k] == ')')
                            break;
                        buf += str[k];
                    }
                    cr[j] = Math.Min(Math.Max(ToInt(buf), 0), 255);
                    buf = "";
                    // The next component starts just past the separator that ended this one.
                    i = k + 1;
                }
                // Each component is clamped to 0 to 255, so rgb(300,-5,0) gives red.
                return Color.FromArgb(cr[0], cr[1], cr[2]);
            }
            // handle # forms
            if (str[0] == '#')
                i = 1;
            // Any value that is neither a known name nor in rgb( form is read as hex, with or
            // without a leading '#'. Each pair of characters fills one component, so "#ff8000"
            // sets all three. A three-digit form such as "#abc" has length 3, so it fills only red
            // from "ab", and green and blue stay 0.
            nLen = str.Substring(i).Length;
            if (nLen >= 2)
                cr[0] = HexStrToDec(str.Substring(i), 2);
            if (nLen >= 4)
                cr[1] = HexStrToDec(str.Substring(i + 2), 2);
            if (nLen >= 6)
                cr[2] = HexStrToDec(str.Substring(i + 4), 2);

            return Color.FromArgb(cr[0], cr[1], cr[2]);
        }

        /// <summary>
        ///  Terminate the previous line (inserting marker if needed)
        /// </summary>		
        internal bool TerminatePrevLine(HtmlEngine.ClsHtmlIn html, bool UseParaSpacing)
        {
            // If the paragraph has already ended, no second marker is sent. If a pending line
            // break is there, it is deleted first, so the paragraph marker replaces it instead of
            // following it.
            if (html.ParaEnded)
                return true;
            if (html.LineBreak)
                DelLastBreak(html, HtmlEngine.CH_BREAK);
            return SendMarker(html, Owner.ParaChar, UseParaSpacing);
        }
        
        /// <summary>
        /// Skip this html group --- until after matching Group End.
        /// </summary>
        internal int SkipHtmlGroup(HtmlEngine.ClsHtmlIn html)
        {
            int SkipGroupLevel;

            // Reads and discards words until the first group end whose level has dropped below the
            // level recorded on entry. Group ends of deeper nested groups are passed over. The
            // result is 1 if GetHtmlWord fails before that point, and 0 once the group is fully
            // skipped.
            SkipGroupLevel = html.GroupLevel;
            do {
                if (!GetHtmlWord(html))
                    return 1;
            } while (!html.GroupEnd || html.GroupLevel >= SkipGroupLevel);
            return 0;
        }

        /// <summary>
        /// SetCharSet:
        ///  Parses html content string for http-equiv charset and sets html charset.
        /// </summary>
        internal bool SetCharSet(string content)
        {
            int i;
            int WinCharSet = 1;
            bool FontChanged = true;

            // DocHtmlCharSet is cleared first, so a content string without a charset entry leaves
            // it empty. In that case the method returns early and DocWinCharSet is left unchanged.
            Owner.DocHtmlCharSet = "";
            if (!ExtractHtmlAttrib2(content, "charset", out Owner.DocHtmlCharSet, '=', ';')){
                return true;
            }
            // The name is looked up in HtmlEngine.HtmlCharSet, and the parallel WinCharSet table
            // gives its code. A name that is not in the table falls back to 1.
            for (i = 0; i < HtmlEngine.TotalCharSets; i++) {
                if (OurCmp(HtmlEngine.HtmlCharSet[i], Owner.DocHtmlCharSet))
                    break;
            }
            if (i == HtmlEngine.TotalCharSets) {
                WinCharSet = 1;
            }
            else {
                WinCharSet = HtmlEngine.WinCharSet[i];
            }
            FontChanged = true;
            if (WinCharSet == Owner.DocWinCharSet)
                FontChanged = false;
            // A change from 0 to 1 is not counted as a font change, so the cached fonts are kept
            // in that case as well as when the code is unchanged.
            if (WinCharSet == 1 && Owner.DocWinCharSet == 0)
                FontChanged = false;
            Owner.DocWinCharSet = WinCharSet;

            // if charset same, no point in flushing font list
            if (FontChanged) {
                // When the character set changes, the first 20 HtsFont entries are marked as not
                // in use, so fonts are not reused under the old character set.
                for (i = 0; i < 20; i++) {
                    Owner.HtsFont[i].InUse = false;
                }
            }
            return true;
        }

        /// <summary>
        /// SetStyleInfo:
        ///  Given a html group, see if there is a style entry that matches
        /// it.  If there is, copy relevant contents.
        /// </summary>
        internal bool SetStyleInfo(HtmlEngine.ClsHtmlIn html, int CurGroup)
        {
            // Shorthand for SetStyleInfoType with type 2.
            return SetStyleInfoType(html, CurGroup, 2);
        }

        /// <summary>
        /// SetStyleInfoType:
        /// </summary>
        internal bool SetStyleInfoType(HtmlEngine.ClsHtmlIn html, int CurGroup, int type)
        {
            int i, j;
            string IdStr = "";
            string ClassStr = "";
            string TempPtr;
            HtmlEngine.ClsHtmlGroup html_group = html.group[CurGroup];
            bool Found = false;

            // The group's style state is reset before matching. It takes a new StyId and new
            // properties only if a rule matches, and otherwise it keeps StyId -1 and StyPropUsed
            // 0.
            html_group.StyPropUsed = 0;

            ExtractHtmlAttrib(html.CtrlArgs, "id", out IdStr);
            ExtractHtmlAttrib(html.CtrlArgs, "class", out ClassStr);
            TempPtr = html.CurWord;
            // The tag name and class are recorded on the group even when no rule matches. The
            // parent checks for deeper groups compare against these two fields.
            html_group.EleClass = ClassStr;
            html_group.EleName = TempPtr;
            html_group.StyId = -1;
            i = 0;
            // Rules are tried in HtsStyle order, and the first match is applied alone. A later,
            // more specific rule is never reached once an earlier one matches.
            while (i < Owner.TotalStyles) {
                Found = false;
                // test for element
                bool StyleElement = (String.Compare(Owner.HtsStyle[i].element, TempPtr, true) == 0);
                bool StyleClass = (String.Compare(Owner.HtsStyle[i].EleClass, ClassStr, true) == 0);
                bool StyleId = (String.Compare(Owner.HtsStyle[i].EleId, IdStr, true) == 0);
                bool StyleUsesElement = Owner.HtsStyle[i].element.Length > 0
                    && String.Compare(Owner.HtsStyle[i].element, "*", true) != 0;
                bool StyleUsesClass = Owner.HtsStyle[i].EleClass.Length > 0;
                bool StyleUsesId = Owner.HtsStyle[i].EleId.Length > 0;
                bool HtmlUsesClass = ClassStr.Length > 0;
                bool HtmlUsesId = IdStr.Length > 0;

                // An element with an id needs a rule with the same id and, if the element has a
                // class, the same class. An element with only a class needs a rule with that
                // class. In both cases the rule's element must also match, unless the rule has no
                // element or uses "*". A bare element matches only rules for its tag name that
                // name neither a class nor an id. All comparisons ignore case.
                if (HtmlUsesId) {
                        if (StyleId && (!HtmlUsesClass || StyleClass)
                            && (!StyleUsesElement || StyleElement))
                            Found = true;
                }
                else if (HtmlUsesClass) {
                    if (StyleClass && (!HtmlUsesId || StyleId)
                        && (!StyleUsesElement || StyleElement))
                        Found = true;
                }
                else if(StyleElement && !StyleUsesClass && !StyleUsesId)
                    Found = true;
                // A rule that names a parent is accepted only if some enclosing group has that tag
                // name, searched from the nearest group outward. If the rule also names a parent
                // class, that nearest matching ancestor must have that class. So a rule with
                // parent "div" and ParentClass "note" fails when the closest enclosing div has
                // another class.
                if (Found && Owner.HtsStyle[i].parent.Length > 0) {
                    // check for proper parent match
                    for (j = CurGroup - 1; j >= 0; j--) {
                        if (String.Compare(html.group[j].EleName, Owner.HtsStyle[i].parent, true) == 0)
                            break;
                    }
                    if (j < 0)
                        Found = false; // never found element indicated
                    if (Found && Owner.HtsStyle[i].ParentClass.Length > 0
                        && String.Compare(Owner.HtsStyle[i].ParentClass, html.group[j].EleClass, true) != 0)
                        Found = false;
                }
                // we found element
                if (Found) {
                    html_group.StyId = i;
                    ApplyStyle(html, html_group, Owner.HtsStyle[i]);
                    return true;
                }
                i++;
            }
            return true;
        }

        /// <summary>
        /// ApplyStyle:
        /// </summary>	
        internal bool ApplyStyle(HtmlEngine.ClsHtmlIn html, HtmlEngine.ClsHtmlGroup pGroup, HtmlEngine.ClsHtsStyle pStyle)
        {
            // The rule's property bits are ORed into the group, and each property is copied only
            // when its bit is set. Properties that the rule does not mention keep the values the
            // group already had.
            pGroup.StyPropUsed |= pStyle.PropUsed;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_COLOR))
                pGroup.StyColor = pStyle.color;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_BK_COLOR))
                pGroup.StyBkColor = pStyle.BkColor;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_LEFT_INDENT))
                pGroup.LeftIndent = pStyle.LeftIndent;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_RIGHT_INDENT))
                pGroup.RightIndent = pStyle.RightIndent;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_INIT_INDENT))
                pGroup.FirstIndent = pStyle.InitIndent;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_SPACE_BEF))
                pGroup.SpaceBefore = pStyle.SpaceBefore;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_SPACE_AFT))
                pGroup.SpaceAfter = pStyle.SpaceAfter;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_TEXT_ALIGN)) {
                // Only the alignment bits 3075 are replaced; any other paragraph flags on the
                // group stay.
                HtmlEngine.ResetUintFlag(ref pGroup.ParaFlags, (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
                pGroup.ParaFlags |= pStyle.ParaFlags & (int)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT);
            }
            // Twips are turned into points with integer division, so 240 twips becomes 12 and 250
            // also becomes 12. A negative size is ignored.
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_TWIPS_SIZE)
                && pStyle.TwipsSize >= 0)
                pGroup.PointSize = pStyle.TwipsSize / 20;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_TYPE_FACE)
                && pStyle.TypeFace != null
                && pStyle.TypeFace.Length > 0)
                pGroup.FontFace = pStyle.TypeFace;
            // For each font-style property the rule names, the group bit is set or cleared to
            // match the rule. This lets a rule turn off bold or italic that the group already had.
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_ITALIC)) {
                if (True(pStyle.FontStyles & (int)TextControl.FS.ITALIC))
                    pGroup.style |= (int)TextControl.FS.ITALIC;
                else
                    HtmlEngine.ResetUintFlag(ref pGroup.style, (int)TextControl.FS.ITALIC);
            }
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_SCAPS)) {
                if (True(pStyle.FontStyles & 131072))
                    pGroup.style |= 131072;
                else
                    HtmlEngine.ResetUintFlag(ref pGroup.style, 131072);
            }
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_BOLD)) {
                if (True(pStyle.FontStyles & (int)TextControl.FS.BOLD))
                    pGroup.style |= (int)TextControl.FS.BOLD;
                else
                    HtmlEngine.ResetUintFlag(ref pGroup.style, (int)TextControl.FS.BOLD);
            }
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_ULINE)) {
                if (True(pStyle.FontStyles & (int)TextControl.FS.UNDERLINE))
                    pGroup.style |= (int)TextControl.FS.UNDERLINE;
                else
                    HtmlEngine.ResetUintFlag(ref pGroup.style, (int)TextControl.FS.UNDERLINE);
            }
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_STRIKE)) {
                if (True(pStyle.FontStyles & (int)TextControl.FS.STRIKE))
                    pGroup.style |= (int)TextControl.FS.STRIKE;
                else
                    HtmlEngine.ResetUintFlag(ref pGroup.style, (int)TextControl.FS.STRIKE);
            }
            // Colours are written both to the style fields above and to the text colour fields.
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_COLOR))
                pGroup.TextColor = pStyle.color;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_BK_COLOR))
                pGroup.TextBkColor = pStyle.BkColor;
            if (True(pStyle.PropUsed & HtmlEngine.SPROP_WIDTH))
                pGroup.width = pStyle.width;
            return true;
        }

        /// <summary>
        /// LoadStyle:
        ///  Load the TeMpStyLe buffer and convert it to HtsStyle format in
        /// the HtsStyle.
        /// </summary>
        internal bool LoadStyle(HtmlEngine.ClsHtmlIn html)
        {
            int i, nLen;
            char ch;
            int start, tokstart, toklen, blstart, bllen;
            HtmlEngine.ClsHtsStyle rec = new HtmlEngine.ClsHtsStyle();

            // With no buffered style text there is nothing to load. An empty buffer is released so
            // that it is not checked again.
            if (Owner.pStyleBuf == null)
                return true;
            nLen = Owner.pStyleBuf.Length;
            if (nLen == 0) {
                Owner.pStyleBuf = null;
                return true;
            }
            for (i = 0; i < nLen; i++) {
                ch = Owner.pStyleBuf[i];
                if (ch == '<' && i + 3 < nLen && Owner.pStyleBuf[i + 1] == '!'
                    && Owner.pStyleBuf[i + 2] == '-' && Owner.pStyleBuf[i + 3] == '-')
                    i += 3;
                else if (ch == '-' && i + 2 < nLen && Owner.pStyleBuf[i + 1] == '-'
                    && Owner.pStyleBuf[i + 2] == '>')
                    i += 2;
                else if (ch == '/' && i + 1 < nLen && Owner.pStyleBuf[i + 1] == '*') {
                    // skip comment
                    i += 2;
                    for (; i < nLen; i++)
                        if (Owner.pStyleBuf[i] == '*' && i + 1 < nLen
                            && Owner.pStyleBuf[i + 1] == '/') {
                            i++;
                            break;
                        }
                }
                else if (ch != ' ' && ch != '\t' && ch != '\n') {
                    // @ rule: an import is skipped up to and with its ';'
                    if (ch == '@' && String.Compare(Owner.pStyleBuf.Substring(i + 1), 0, "import", 0, 6) == 0) {
                        i++;
                        while (i < nLen) {
                            if (Owner.pStyleBuf[i] == ';')
                                break;
                            i++;
                        }
                        continue;
                    }
                    // we got a style element, find name
                    start = i;
                    for (; i < nLen; i++) {				// grab element
                        if (Owner.pStyleBuf[i] == '{')
                            break;
                    }
                    // A rule with no '{', an empty selector or an empty block ends parsing of the
                    // whole buffer. Rules after it are not loaded.
                    if (i == nLen)
                        break;
                    tokstart = start;
                    toklen = i - start;
                    if (toklen <= 0)
                        break;
                    blstart = i + 1;
                    for (; i < nLen; i++) {				// grab element
                        if (Owner.pStyleBuf[i] == '}')
                            break;
                    }
                    bllen = i - blstart;
                    if (bllen <= 0)
                        break;
                    // GetStyleProps turns the block into a property record. ExtractStyles then
                    // receives the selector text together with that record. Both are given the
                    // rest of the buffer plus a length that limits them to their own part.
                    GetStyleProps(html, Owner.pStyleBuf.Substring(blstart), bllen, out rec);
                    ExtractStyles(html, Owner.pStyleBuf.Substring(tokstart), toklen, rec);
                }
            }
            // The buffer is released once it has been parsed, so the same rules are not loaded
            // twice.
            Owner.pStyleBuf = null;
            return true;
        }
    }
}
