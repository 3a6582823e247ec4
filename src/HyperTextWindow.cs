/*
 * Acts as the public face of a hypertext editing window over a Tern instance. It builds eight
 * helper objects, each handed this window, and holds the shared document, style, dialog, form,
 * frame, tag and script state they read and write through it. Every constructor runs CommonInit
 * and only then an initialization routine, so the helpers exist before initialization starts. Host
 * code subscribes to the events here, and the helpers raise them through the internal Fire
 * methods. Almost every public method is a one-line forward to one helper, and its result is
 * handed back unchanged.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CalvoTia.TE;
using static CalvoTia.HT.HtmlEngine;

namespace CalvoTia.HT
{
	public class HyperTextWindow
	{
		/// <summary>
		/// The Tern passed to the constructor. TernDispose disposes it and sets it back to null.
		/// </summary>
		internal  CalvoTia.TE.Tern  tern=null;
		/// <summary>
		/// Helper objects created in CommonInit. Each is constructed with this window, so they
		/// share the fields declared below and can reach one another through it.
		/// </summary>
		internal  CInit		init=null;
		internal  CMisc		misc=null;
		internal  CEdit		edit=null;
		internal  ScriptOperations		scr=null;
		internal  HtmlReader		inp=null;
		internal  COut		outp=null;
		internal  MenuOperations		mnu=null;
		internal  CImg		img=null;

		/// <summary>
		/// Same as the two-argument constructor called with standalone set to true.
		/// </summary>
		public HyperTextWindow(CalvoTia.TE.Tern Tern)
		{
			CommonInit(Tern);
			init.HtsInitialize(true);
		}


		/// <summary>
		/// The standalone flag goes straight to HtsInitialize after the helpers are wired.
		/// </summary>
		public HyperTextWindow(CalvoTia.TE.Tern Tern, Boolean standalone)
		{
			CommonInit(Tern);
			init.HtsInitialize(standalone);
		}

		/// <summary>
		/// Script-hosted variant. The window paths, class suffix and script object go to
		/// HtsInitialize2 instead of HtsInitialize.
		/// </summary>
		public HyperTextWindow(CalvoTia.TE.Tern Tern, String ScriptWinPath,
			  String ScriptParentWinPath, String ScriptClassSuffix, int ScriptObj)
		{
			CommonInit(Tern);
			init.HtsInitialize2(ScriptWinPath, ScriptParentWinPath, ScriptClassSuffix, ScriptObj);
		}

		/// <summary>
		/// Creates a fresh Tern that is not yet attached to any window. The caller passes it to one
		/// of the constructors.
		/// </summary>
		static public Tern HtnTern()
		{
			return new Tern();
		}

		/// <summary>
		/// After this call tern is null. Calling it a second time throws NullReferenceException,
		/// because tern.Dispose() is then invoked on null.
		/// </summary>
		public void TernDispose() 
		{
			tern.Dispose();
			tern=null;
		}

		/// <summary>
		/// Runs in two passes. The first pass constructs all eight helpers. The second calls SetRef
		/// on each one.
		/// </summary>
		private void CommonInit(CalvoTia.TE.Tern Tern)
		{
			tern=Tern;
			init=new CInit(this);
			misc=new CMisc(this);
			edit=new CEdit(this);
			scr=new ScriptOperations(this);
			inp=new HtmlReader(this);
			outp=new COut(this);
			mnu=new MenuOperations(this);
			img=new CImg(this);

			// Every helper field is already assigned before the first SetRef runs. Because of
			// this, no SetRef call sees a sibling field that is still null, whatever order the
			// calls run in.
			init.SetRef();
			misc.SetRef();
			edit.SetRef();
			scr.SetRef();
			inp.SetRef();
			outp.SetRef();
			mnu.SetRef();
			img.SetRef();
		}

		protected void Dispose(bool disposing)
		{
		}


		internal  int   TotalStyles;

		/// <summary>
		/// Both arrays get a fixed length from constants in HtmlEngine, brought in by the static
		/// using. Their length cannot grow later, so an index at or above FONT_TOTAL or
		/// MAX_HTS_STYLES throws IndexOutOfRangeException.
		/// </summary>
		internal  StrFont[]   HtsFont=new StrFont[FONT_TOTAL];
		internal  ClsHtsStyle[]   HtsStyle=new ClsHtsStyle[MAX_HTS_STYLES];

		internal  String pStyleBuf;

		internal  CalvoTia.HT.HyperTextWindow  ActiveHtn;

		internal  int  LastError;

		internal  char  ParaChar;
		internal  char  BulletChar;
		internal  int   ParaSpaceAfter;
		internal  int   ParaSpaceBefore;

		internal  int   SysCharWidth;
		internal  int   SysCharHeight;
		internal  int   ScrResX;
		internal  int   ScrResY;
		internal  Color   TextDefBkColor;
		internal  Color   CurWinBkColor;
		internal  Color   NewWinBkColor;
		internal  Color   CurTextColor;
		internal  Color   LinkColor;
		internal  int     LinkStyle;
		internal  String  LinkBase;

		internal  int   DlgInt1;
		internal  int   DlgInt2;
		internal  int   DlgInt3;
		internal  int   DlgInt4;
		internal  int   DlgInt5;
		internal  int   DlgResult;
		internal  String DlgString1;
		internal  String DlgString2;
		internal  String DlgString3;
		internal  String DlgString4;
		internal  String DlgString5;
		internal  String DlgTypeface;
		internal  Color  DlgColor1;
		internal  bool   DlgCancel;

		/// <summary>
		/// These have no initializer, so both arrays are null after construction until some code
		/// assigns them.
		/// </summary>
		internal  ClsForm[]   	form;
		internal  ClsField[]  	InField;

		internal  int   TotalForms;
		internal  int   TotalFields;
		internal  int   NextFieldId;
		internal  int   SentForm;
		internal  int   SentField;
		internal  int   MaxForms;
		internal  int   MaxFields;

		/// <summary>
		/// No initializer here either; it stays null until assigned.
		/// </summary>
		internal  ClsFrame   frame;

		internal  String   TargetFrame;
		internal  String   FrameName;
		internal  String   DefTarget;

		internal  CalvoTia.HT.HyperTextWindow		TopHtn;
		internal  CalvoTia.HT.HyperTextWindow		FrmParentHtn;
		internal  CalvoTia.HT.HyperTextWindow		FrmHtn;
		internal  bool			IgnoreActiveWnd;

		internal  int		FrameNo;

		internal  int		TotalTags;
		internal  int		MaxTags;
		/// <summary>
		/// Declared without an initializer, like the form and field arrays above.
		/// </summary>
		internal  ClsTag[]	TagTbl;

		internal  int  		ScriptObject;
		internal  int  		ScriptErrorObject;

		internal  String  	pScript;
		internal  int  	    ScriptLen;
		internal  String  	WinPath;
		internal  String  	ParentWinPath;
		internal  String  	ClassSuffix;
		internal  int    	ScriptLang;

		internal  String  FileName;
		internal  String  BkndPictFile;
		internal  String  DocTitle;

		internal  bool  IsHtmlFile;
		internal  bool  DivForPara;
		internal  bool  ParaOpened;
		internal  int   PictCount;

		internal  int   BaseFontSize;

		internal  bool  BkColorSet;
		internal  bool  TextColorSet;
		internal  bool  InRtfToHtml;
		internal  bool  FontTagOpen;
		internal  bool  SpanTagOpen;
		internal  int   	StyleTagOpen;
		internal  bool  InViewMode;

		internal  int   	HtsFlags;
		internal  int   	HtsFlags2;
		internal  int   	HtsOpFlags;
		internal  int   	UsfList;

		internal  String    DocHtmlCharSet;
		internal  int		DocWinCharSet;

		/// <summary>
		/// Fixed-size flag arrays, all false at construction. The first three accept indexes 0 to
		/// 19 and the two list arrays accept 0 to 6. Any index outside those ranges throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal  bool[]    CellOpen=new bool[20];
		internal  bool[]    RowOpen=new bool[20];
		internal  bool[]    OpenCellIsHdr=new bool[20];
		internal  bool[]    LiFontOpen=new bool[7];
		internal  bool[]    LiOpen=new bool[7];

		internal  StrAnim		HtsAnim;
		internal  bool  		InDrawEval;

		internal  ClsSaveHtml	SaveHtml;
  	  
		//// events

		//   PictId
			
		public delegate void  EventPictId(Object Sender, int pict);
		/// <summary>
		/// Every event below follows the same pattern: a private delegate field with explicit add
		/// and remove accessors marked Synchronized. For instance members, Synchronized locks on
		/// this window during the call, so concurrent subscribe and unsubscribe calls cannot lose
		/// each other's changes to the field.
		/// </summary>
		private  EventPictId    pictIdHandler;
		public event EventPictId PictId 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { pictIdHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ pictIdHandler-=value; }
		}

		/// <summary>
		/// Does nothing when no handler is attached. Otherwise the multicast delegate calls each
		/// handler in the order it was added, passing this window as Sender.
		/// </summary>
		internal void FirePictId(int pict)
		{
			if (pictIdHandler != null){pictIdHandler(this,pict);}
		}

		//   BkPict
			
		public delegate void  EventBkPict(Object Sender);
		private  EventBkPict   bkPictHandler;
		public event EventBkPict BkPict 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { bkPictHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ bkPictHandler-=value; }
		}
		/// <summary>
		/// Same null-guarded pattern, with no data beyond the sender.
		/// </summary>
		internal void FireBkPict()
		{
			if (bkPictHandler != null){bkPictHandler(this);}
		}

		//   Picture
			
		public delegate int EventPicture(Object Sender, ref String PictFile);
		private  EventPicture   pictureHandler;
		public event EventPicture Picture 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { pictureHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ pictureHandler-=value; }
		}
		/// <summary>
		/// Returns 0 when no handler is attached. With several handlers, each is called in turn and
		/// only the last handler's return value survives. For example, if handlers return 1 then 5,
		/// result is 5. Because PictFile is passed by ref, each handler sees any value the previous
		/// handler wrote, and the caller receives the final one.
		/// </summary>
		internal int FirePicture(ref String PictFile)
		{
			int  result;

			if (pictureHandler != null)
				result=pictureHandler(this, ref PictFile);
			else
				result=0;
			return  result;
		}

		//   FileTitle
			
		public delegate void  EventFileTitle(Object Sender, String title);
		private  EventFileTitle   fileTitleHandler;
		public event EventFileTitle FileTitle 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { fileTitleHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ fileTitleHandler-=value; }
		}
		/// <summary>
		/// Passes the title string through unchanged to every subscriber. Nothing happens if none
		/// are attached.
		/// </summary>
		internal void FireFileTitle(String title)
		{
			if (fileTitleHandler != null)
				fileTitleHandler(this, title);
		}

		//   DocBase
			
		public delegate void  EventDocBase(Object Sender, String FileBase);
		private  EventDocBase   docBaseHandler;
		public event EventDocBase DocBase 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { docBaseHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ docBaseHandler-=value; }
		}
		/// <summary>
		/// Null-guarded like the others, with the base path as the only argument.
		/// </summary>
		internal void FireDocBase(String FileBase)
		{
			if (docBaseHandler != null)
				docBaseHandler(this,FileBase);
		}

		//   LinkUrl
			
		public delegate void  EventLinkUrl(Object Sender, String url);
		private  EventLinkUrl   linkUrlHandler;
		public event EventLinkUrl LinkUrl 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { linkUrlHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ linkUrlHandler-=value; }
		}
		/// <summary>
		/// Null-guarded; the url reaches each handler in subscription order.
		/// </summary>
		internal void FireLinkUrl(String url)
		{
			if (linkUrlHandler != null)
				linkUrlHandler(this,url);
		}

		//   ChildFrameName
			
		public delegate void  EventChildFrameName(Object Sender, String name);
		private  EventChildFrameName   childFrameNameHandler;
		public event EventChildFrameName ChildFrameName 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { childFrameNameHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ childFrameNameHandler-=value; }
		}
		/// <summary>
		/// Same pattern, passing the frame name.
		/// </summary>
		internal void FireChildFrameName(String name)
		{
			if (childFrameNameHandler != null)
				childFrameNameHandler(this,name);
		}

		//   ChildFrameFile
			
		public delegate void  EventChildFrameFile(Object Sender, ref String name);
		private  EventChildFrameFile   childFrameFileHandler;
		public event EventChildFrameFile ChildFrameFile 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { childFrameFileHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ childFrameFileHandler-=value; }
		}
		/// <summary>
		/// The name is passed by ref, so handlers can replace it. With two handlers, the second
		/// receives whatever string the first left, and the caller ends with the last value
		/// written. With no handlers, name comes back untouched.
		/// </summary>
		internal void FireChildFrameFile(ref String name)
		{
			if (childFrameFileHandler != null)
				childFrameFileHandler(this,ref name);
		}

		//	InternalLink

		public delegate void  EventInternalLink(Object Sender, String name);
		private  EventInternalLink   internalLinkHandler;
		public event EventInternalLink InternalLink 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { internalLinkHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ internalLinkHandler-=value; }
		}
		/// <summary>
		/// Null-guarded; the name is passed by value, so handlers cannot change the caller's
		/// string.
		/// </summary>
		internal void FireInternalLink(String name)
		{
			if (internalLinkHandler != null)
				internalLinkHandler(this,name);
		}

		//  LinkInfo
			
		public delegate void  EventLinkInfo(Object Sender, String info);
		private  EventLinkInfo   linkInfoHandler;
		public event EventLinkInfo LinkInfo 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { linkInfoHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ linkInfoHandler-=value; }
		}
		/// <summary>
		/// Same pattern, passing the info text.
		/// </summary>
		internal void FireLinkInfo(String info)
		{
			if (linkInfoHandler != null)
				linkInfoHandler(this,info);
		}

		//   Link
			
		public delegate void  EventLink(Object Sender, String url);
		private  EventLink   linkHandler;
		public event EventLink Link 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { linkHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ linkHandler-=value; }
		}
		/// <summary>
		/// Same pattern, passing the url.
		/// </summary>
		internal void FireLink(String url)
		{
			if (linkHandler != null)
				linkHandler(this,url);
		}

		//   Form
			
		public delegate void  EventForm(Object Sender, int form);
		private  EventForm   formHandler;
		public event EventForm Form 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { formHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ formHandler-=value; }
		}
		/// <summary>
		/// Passes the form number through to subscribers. The int parameter hides the form array
		/// field inside this method only.
		/// </summary>
		internal  void FireForm(int form)
		{
			if (formHandler != null)
				formHandler(this,form);
		}

		//   SavePicture
			
		public delegate void  EventSavePicture(Object Sender, ref String FileName);
		private  EventSavePicture   savePictureHandler;
		public event EventSavePicture SavePicture 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { savePictureHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ savePictureHandler-=value; }
		}
		/// <summary>
		/// By-ref like ChildFrameFile: handlers can substitute a different file name, and the
		/// caller sees the last one written. With no handlers the name is left as it was.
		/// </summary>
		internal void FireSavePicture(ref String FileName)
		{
			if (savePictureHandler != null)
				savePictureHandler(this,ref FileName);
		}

		//   Close
			
		public delegate void  EventClose(Object Sender, String FileName);
		private  EventClose   closeHandler;
		public event EventClose Close 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { closeHandler+=value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ closeHandler-=value; }
		}
		/// <summary>
		/// Null-guarded like the others, passing the file name.
		/// </summary>
		internal  void FireClose(String FileName)
		{
			if (closeHandler != null)
				closeHandler(this,FileName);
		}

		 /// <summary>
		 /// The msg array is forwarded as a single array argument to the CMisc instance bound to
		 /// this window.
		 /// </summary>
		 public bool OurPrintf(params Object [] msg)
		 {return misc.OurPrintf(msg);}

		 /// <summary>
		 /// Menu construction is done entirely by the MenuOperations helper; this only returns what
		 /// it produces.
		 /// </summary>
		 public MainMenu BuildMenu()    {return mnu.BuildMenu();}

		 /// <summary>
		 /// Static, so it can be called without a window. It forwards to the static member of CMisc
		 /// rather than to an instance.
		 /// </summary>
		 public static bool StcPrintf(params Object [] msg)
		 {return CMisc.StcPrintf(msg);}

		 /// <summary>
		 /// Reading and picture loading below all go to the HtmlReader helper. The bool result is
		 /// returned as is.
		 /// </summary>
		 public bool HtsReadFromTer(bool FromFile, String InFile, String data, String key)
		 {return inp.HtsReadFromTer(FromFile,InFile,data,key);}
		 public  bool HtsSetPicture(int pict, int PictType, String PictFile)
		 {return inp.HtsSetPicture(pict,PictType,PictFile);}
		 public  bool HtsNewFile()
		 {return inp.HtsNewFile();}
		 public  bool HtsOpenFile()
		 {return inp.HtsOpenFile();}
		 /// <summary>
		 /// The four arguments go to HtmlReader.HtsRead in the same order, with no checks here.
		 /// </summary>
		 public bool HtsRead(int input, String pInFile, String HtmlData, String dest)
		 {return inp.HtsRead(input,pInFile,HtmlData,dest);}

		 /// <summary>
		 /// Pairs a set-or-clear switch with a flag value. The int returned by misc is passed back
		 /// unchanged.
		 /// </summary>
		 public int  HtsSetFlags(bool set, int flags)
		 {return misc.HtsSetFlags(set,flags);}
		 /// <summary>
		 /// Active-window getters and setters, mode queries and read-only control are all delegated
		 /// to CMisc.
		 /// </summary>
		 public  bool HtsSetActiveWnd(HyperTextWindow htn)   {return misc.HtsSetActiveWnd(htn);}
		 public  HyperTextWindow  HtsGetActiveWnd()    {return misc.HtsGetActiveWnd();}
		 public  bool HtsInViewMode()     {return misc.HtsInViewMode();}
		 public  bool HtsModified()     {return misc.HtsModified();}
		 public  bool HtsSetReadOnly(bool ReadOnly)
		 {return misc.HtsSetReadOnly(ReadOnly);}
		 public bool FrameSetReadOnly(ClsFrame FrameSet, bool ReadOnly)
		 {return misc.FrameSetReadOnly(FrameSet,ReadOnly);}
		 /// <summary>
		 /// Clearing is handled by CInit, not CMisc, unlike the neighbouring calls.
		 /// </summary>
		 public  bool HtsClearWindow()    {return init.HtsClearWindow();}

		 /// <summary>
		 /// Frame target and name accessors. The out parameters are filled by misc and pass
		 /// straight through to the caller.
		 /// </summary>
		 public  bool HtsSetTarget(String target)  {return misc.HtsSetTarget(target);}
		 public  bool HtsGetTarget(out String target)  {return misc.HtsGetTarget(out target);}
		 public  bool HtsSetFrameName(String name)  {return misc.HtsSetFrameName(name);}
		 public  bool HtsSetDefaultTarget(String target) 
             {return misc.HtsSetDefaultTarget(target);}
		 public  bool HtsGetCurPath(out String path) {return misc.HtsGetCurPath(out path);}
		 public  bool HtsGetFrameName(out String name)     {return misc.HtsGetFrameName(out name);}

		 /// <summary>
		 /// Saving and writing go to COut, while the RTF conversion and reformat calls between them
		 /// go to CEdit.
		 /// </summary>
		 public  bool HtsSave(int output, String OutFile, out String HtmlText)
		 {return outp.HtsSave(output,OutFile,out HtmlText);}
		 public  bool HtsRtfToHtml(String BasePictFile)     {return edit.HtsRtfToHtml(BasePictFile);}
		 public  bool HtsRtfToHtmlEx(String BasePictFile, int flags)
		 {return edit.HtsRtfToHtmlEx(BasePictFile,flags);}
		 public  bool HtsReformat()      {return edit.HtsReformat();}
		 public bool HtsWrite(int output, String OutFile, out String HtmlText, bool WriteSelection)
		 {return outp.HtsWrite(output,OutFile,out HtmlText,WriteSelection);}
		 /// <summary>
		 /// Tag, title and positioning calls. The out parameters of HtsGetTagData come directly
		 /// from misc.
		 /// </summary>
		 public  bool HtsPositionName(String name)    {return edit.HtsPositionName(name);}
		 public  bool HtsSetUserTag(int id, String str)
		 {return misc.HtsSetUserTag(id,str);}
		 public  int HtsGetTagData(int type, int id, int start, out int int1,out int int2,out String str1,out String str2)
		 {return misc.HtsGetTagData(type,id,start,out int1,out int2,out str1,out str2);}
		 public  bool HtsGetUserTag(int id, out String str) {return misc.HtsGetUserTag(id,out str);}
		 public  int HtsGetUsfList()      {return misc.HtsGetUsfList();}
		 public  bool HtsSetDocTitle(String title)   {return misc.HtsSetDocTitle(title);}

		 /// <summary>
		 /// Path classification and download calls, all handled by CMisc.
		 /// </summary>
		 public  bool HtsIsLocalFile(String path)    {return misc.HtsIsLocalFile(path);}
		 public  bool HtsIsHttpFile(String path)     {return misc.HtsIsHttpFile(path);}
		 public  bool HtsSetDownloadDir(String path)     {return misc.HtsSetDownloadDir(path);}
		 public  bool HtsInternetGet(String url, String OutFile, bool GetFromCache)
		 {return misc.HtsInternetGet(url,OutFile,GetFromCache);}

		 /// <summary>
		 /// Command dispatch by id goes to MenuOperations. The form and field queries that follow
		 /// go to CEdit.
		 /// </summary>
		 public  bool HtsCommand(int CmdId)     {return mnu.HtsCommand(CmdId);}
		 public  int HtsGetFormInfo(int FormNo, out String action, out String method)
		 {return edit.HtsGetFormInfo(FormNo, out action,out method);}
		 public  int HtsGetFieldData(int FormNo, int FieldNo, out String name, out int IntData, out String TextData)
		 {return edit.HtsGetFieldData(FormNo, FieldNo, out name, out IntData, out TextData);}

		 /// <summary>
		 /// Closing goes to COut; phBuf is filled there.
		 /// </summary>
		 public  bool HtsClose(int output, String OutFile, out String phBuf)
		 {return outp.HtsClose(output,OutFile,out phBuf);}
		 /// <summary>
		 /// Mirror of HtsReadFromTer on the output side, also routed to COut.
		 /// </summary>
		 public  bool HtsSaveFromTer(bool ToFile, String OutFile, out String buf, String key)
		 {return outp.HtsSaveFromTer(ToFile,OutFile,out buf,key);}

		 /// <summary>
		 /// Paragraph and link queries and updates are all answered by CEdit through out
		 /// parameters.
		 /// </summary>
		 public bool HtsGetParaAttrib(out int HdrLevel, out int ListType, out int ListLevel, out int ParaAuxId, out int MiscType)
		 {return edit.HtsGetParaAttrib(out HdrLevel, out ListType, out ListLevel, out ParaAuxId, out MiscType);}
		 public bool HtsGetLinkDataEx(out String LinkHref, out String LinkName, out String LinkTarget)
		 {return edit.HtsGetLinkDataEx(out LinkHref, out LinkName, out LinkTarget);}
		 public bool HtsGetLinkData(out String LinkHref, out String LinkName)
		 {return edit.HtsGetLinkData(out LinkHref, out LinkName);}
		 public bool HtsUpdateLinkEx(String LinkHref, String LinkName, String LinkTarget, bool repaint)
		 {return edit.HtsUpdateLinkEx(LinkHref, LinkName, LinkTarget, repaint);}
		 public bool HtsUpdateLink(String LinkHref, String LinkName, bool repaint)
		 {return edit.HtsUpdateLink(LinkHref, LinkName, repaint);}
		 /// <summary>
		 /// Form id, rule and selection-list edits are forwarded to CEdit with their arguments
		 /// unchanged.
		 /// </summary>
		 public int HtsEditFormId(Boolean NewForm, int id, int method, String action, bool ShowDialog)
		 {return edit.HtsEditFormId(NewForm,id,method,action,ShowDialog);}
		 public bool HtsSetFormId(int FormId)           {return edit.HtsSetFormId(FormId);}
		 public bool HtsEditRule(int width, int thickness, int align, bool repaint)
		 {return edit.HtsEditRule(width, thickness, align, repaint);}
		 public  bool HtsAddSelectionItem(int CtlId, String text, String value, bool selected, bool insert)
		 {return edit.HtsAddSelectionItem(CtlId,text,value,selected,insert);}
		 public  bool HtsDelSelectionItem(int CtlId)     {return edit.HtsDelSelectionItem(CtlId);}

		 /// <summary>
		 /// Font and link-appearance settings go to CMisc, whether or not a dialog is involved.
		 /// </summary>
		 public  bool HtsSetFontDlg(int font)     {return misc.HtsSetFontDlg(font);}
		 public  bool HtsSetFont(int font, String typeface, int PointSize, int style, Color TextColor, Color TextBkColor, bool repaint)
		 {return misc.HtsSetFont(font,typeface,PointSize,style,TextColor,TextBkColor,repaint);}
		 public  bool HtsSetLinkInfoDlg()     {return misc.HtsSetLinkInfoDlg();}
		 public  bool HtsSetLinkInfo(int style,  Color TextColor)
		 {return misc.HtsSetLinkInfo(style,TextColor);}

		 /// <summary>
		 /// Insert operations return CEdit's result unchanged: an int for pictures and fields, a
		 /// bool for links and rules.
		 /// </summary>
		 public int HtsInsertPicture(String file,int align, bool IsMap, bool IsInput, bool repaint)
		 {return edit.HtsInsertPicture(file,align,IsMap,IsInput,repaint);}
		 public  bool HtsInsertLink(String LinkText, String LinkPict, String LinkHref, String LinkName, bool IsMap, bool repaint)
		 {return edit.HtsInsertLink(LinkText,LinkPict,LinkHref,LinkName,IsMap,repaint);}
		 public  bool HtsInsertRule(bool repaint)     {return edit.HtsInsertRule(repaint);}
		 public int HtsInsertTextField(String name, int type, int NumCols, int MaxCols, int NumRows, String InitText, bool repaint)
		 {return edit.HtsInsertTextField(name,type,NumCols,MaxCols,NumRows,InitText,repaint);}
		 public int HtsInsertButtonField(String name, 
					 int type, bool IsChecked, String value, bool repaint)
		 {return edit.HtsInsertButtonField(name,type,IsChecked,value,repaint);}
		 public int HtsInsertSelectField(String name, bool MultSelect, int NumLines, bool repaint)
		 {return edit.HtsInsertSelectField(name,MultSelect,NumLines,repaint);}

		 /// <summary>
		 /// Font size set and get. The relative flag is handed to CEdit going in and filled by it
		 /// coming out.
		 /// </summary>
		 public  bool HtsSetFontSize(int size, bool relative, bool repaint)
		 {return edit.HtsSetFontSize(size,relative,repaint);}
		 public int HtsGetFontSize(out bool relative) {return edit.HtsGetFontSize(out relative);}

		 /// <summary>
		 /// Paragraph formatting setters. Each passes its repaint flag to CEdit along with its own
		 /// arguments.
		 /// </summary>
		 public  bool HtsParaNormal(bool repaint)     {return edit.HtsParaNormal(repaint);}
		 public  bool HtsSetHeader(int HdrLevel, bool repaint)
		 {return edit.HtsSetHeader( HdrLevel,  repaint);}
		 public  bool HtsSetList(int ListType, int ListLevel, int DtDd, bool repaint)
		 {return edit.HtsSetList(ListType,ListLevel,DtDd,repaint);}
		 public  bool HtsSetListEx(int ListType, int ListLevel, int DtDd, int nbr,bool repaint)
		 {return edit.HtsSetListEx(ListType,ListLevel,DtDd,nbr,repaint);}
		 public  bool HtsSetMiscParaType(int type, bool repaint)
		 {return edit.HtsSetMiscParaType(type,repaint);}
		 public  bool HtsSetForm(bool IsForm, bool repaint)
		 {return edit.HtsSetForm(IsForm,repaint);}
		 public  bool HtsSetParaSpace(bool space, bool repaint)
		 {return edit.HtsSetParaSpace(space,repaint);}

		 /// <summary>
		 /// Static, callable before any window exists. It forwards to a static member of CInit.
		 /// </summary>
		 public static bool HtsSetLicenseKey(String key)   {return CInit.HtsSetLicenseKey(key);}
		 public  String HtsGetFileName()     {return misc.HtsGetFileName();}
		 /// <summary>
		 /// Returns whatever window CInit reports as top.
		 /// </summary>
		 public  HyperTextWindow  HtsGetTopWin()     {return init.HtsGetTopWin();}
		 /// <summary>
		 /// Menu enable and select queries are answered by MenuOperations.
		 /// </summary>
		 public  bool HtsMenuEnable(int MenuId)     {return mnu.HtsMenuEnable(MenuId);}
		 public  bool HtsMenuSelect(int MenuId)     {return mnu.HtsMenuSelect(MenuId);}

		 /// <summary>
		 /// Static like HtsSetLicenseKey, but it forwards to a static member of CMisc.
		 /// </summary>
		 public static bool HtsSetBkColor(Color color)   {return CMisc.HtsSetBkColor(color);}
		 public  bool HtsSetBkPict(String PictFile)     {return edit.HtsSetBkPict(PictFile);}
		 /// <summary>
		 /// Static; the seven sizes go in order to a static member of CEdit.
		 /// </summary>
		 public static bool HtsSetFontSizeTbl(int size1, int size2, int size3, int size4, 
			 int size5, int size6, int size7)
		 {return CEdit.HtsSetFontSizeTbl(size1, size2, size3, size4, size5, size6, size7);}
		 public  bool HtsSetNewBkColor(Color color, bool set)
		 {return edit.HtsSetNewBkColor(color,set);}
		 public  bool HtsSetNewTextColor(Color color)
		 {return edit.HtsSetNewTextColor(color);}
		 /// <summary>
		 /// Static, forwarding to a static member of CEdit; no instance state is touched here.
		 /// </summary>
		 public static bool HtsSetPictFileBase(String name)
		 {return CEdit.HtsSetPictFileBase(name);}

		 /// <summary>
		 /// Instance call, unlike its static neighbours, so it goes to this window's CEdit.
		 /// </summary>
		 public bool HtsSetTableWidth(int width, bool repaint)
		 {return edit.HtsSetTableWidth(width,repaint);}
		 /// <summary>
		 /// Same shape as HtsSetFlags: a set switch and flag bits. CMisc returns the int, which is
		 /// passed back as is.
		 /// </summary>
		 public int HtsSetFlags2(bool set, int flags)
		 {return misc.HtsSetFlags2(set,flags);}
	  
	}
}
