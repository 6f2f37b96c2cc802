// Stand-in for Visual Studio's core editor as the language services see it: a text buffer
// (IVsTextLines over the document's text), a view with its caret (IVsTextView), and the host
// commands that do the editor's part of each language-service job (colour a file, complete a
// word, quick info, parameter info, brace matching, comment and uncomment, F1) and print what
// the service answered. It holds no logic of the project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    /// <summary>A text buffer over a document's text: lines end with \n (a \r before it is not part of the line).</summary>
    public partial class TextLinesStandIn : StandInObject
    {
        public readonly DocumentStandIn Document;
        /// <summary>The colorizer of the buffer's language (IVsLanguageInfo.GetColorizer).</summary>
        public IVsColorizer Colorizer;

        public TextLinesStandIn(DocumentStandIn document)
            : base(typeof(IVsTextLines), typeof(IVsTextBuffer), typeof(IVsUserData), typeof(IConnectionPointContainer), typeof(IVsTextColorState), typeof(IVsExpansion), typeof(IVsCompoundAction))
        {
            Document = document;
        }

        private string Text { get { return Document.Text.ToString(); } }

        /// <summary>Offset of each line's start.</summary>
        private List<int> LineStarts()
        {
            var starts = new List<int> { 0 };
            string text = Text;
            for (int i = 0; i < text.Length; i++)
                if (text[i] == '\n')
                    starts.Add(i + 1);
            return starts;
        }

        public string Line(int line)
        {
            List<int> starts = LineStarts();
            int end = line + 1 < starts.Count ? starts[line + 1] - 1 : Text.Length;
            return Text.Substring(starts[line], end - starts[line]).TrimEnd('\r');
        }

        public int GetLineCount(out int piLineCount)
        {
            piLineCount = LineStarts().Count;
            return VSConstants.S_OK;
        }

        public int GetLastLineIndex(out int piLine, out int piIndex)
        {
            piLine = LineStarts().Count - 1;
            piIndex = Line(piLine).Length;
            return VSConstants.S_OK;
        }

        public int GetLengthOfLine(int iLine, out int piLength)
        {
            piLength = Line(iLine).Length;
            return VSConstants.S_OK;
        }

        public int GetLineText(int iStartLine, int iStartIndex, int iEndLine, int iEndIndex, out string pbstrBuf)
        {
            int start, end;
            GetPositionOfLineIndex(iStartLine, iStartIndex, out start);
            GetPositionOfLineIndex(iEndLine, iEndIndex, out end);
            pbstrBuf = Text.Substring(start, end - start);
            return VSConstants.S_OK;
        }

        public int GetPositionOfLineIndex(int iLine, int iIndex, out int piPosition)
        {
            piPosition = LineStarts()[iLine] + iIndex;
            return VSConstants.S_OK;
        }

        public int GetLineIndexOfPosition(int iPosition, out int piLine, out int piColumn)
        {
            List<int> starts = LineStarts();
            piLine = starts.FindLastIndex(s => s <= iPosition);
            piColumn = iPosition - starts[piLine];
            return VSConstants.S_OK;
        }

        /// <summary>Replaces a span with UTF-16 text (the editor's string form).</summary>
        public int ReplaceLines(int iStartLine, int iStartIndex, int iEndLine, int iEndIndex, IntPtr pszText, int iNewLen, TextSpan[] pChangedSpan)
        {
            int start, end;
            GetPositionOfLineIndex(iStartLine, iStartIndex, out start);
            GetPositionOfLineIndex(iEndLine, iEndIndex, out end);
            string text = iNewLen == 0 ? "" : Marshal.PtrToStringUni(pszText, iNewLen);
            Document.Text.Remove(start, end - start).Insert(start, text);
            if (pChangedSpan != null && pChangedSpan.Length > 0)
            {
                int endLine, endIndex;
                GetLineIndexOfPosition(start + text.Length, out endLine, out endIndex);
                pChangedSpan[0] = new TextSpan { iStartLine = iStartLine, iStartIndex = iStartIndex, iEndLine = endLine, iEndIndex = endIndex };
            }
            return VSConstants.S_OK;
        }

        public int GetUndoManager(out IOleUndoManager ppUndoManager)
        {
            ppUndoManager = null;
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>IVsCompoundAction: edits undone as one; the stand-in keeps no undo.</summary>
        public int OpenCompoundAction(string pszDescription) { return VSConstants.S_OK; }

        public int CloseCompoundAction() { return VSConstants.S_OK; }

        public int LockBuffer() { return VSConstants.S_OK; }

        public int UnlockBuffer() { return VSConstants.S_OK; }

        /// <summary>IVsTextColorState: the colorizer's state at a line's start, from colouring the lines above it.</summary>
        public int GetColorStateAtStartOfLine(int iLine, out int piState)
        {
            Colorizer.GetStartState(out piState);
            for (int line = 0; line < iLine; line++)
            {
                string text = Line(line);
                IntPtr chars = Marshal.StringToCoTaskMemUni(text);
                piState = Colorizer.ColorizeLine(line, text.Length, chars, piState, new uint[text.Length + 1]);
                Marshal.FreeCoTaskMem(chars);
            }
            return VSConstants.S_OK;
        }

        /// <summary>The stand-in colours a line when asked: nothing is kept to recolour.</summary>
        public int ReColorizeLines(int iTopLine, int iBottomLine) { return VSConstants.S_OK; }

        /// <summary>IVsUserData: the buffer's moniker is its file.</summary>
        public int GetData(ref Guid riidKey, out object pvtData)
        {
            pvtData = riidKey == typeof(IVsUserData).GUID ? Document.FullName : null;
            return pvtData != null ? VSConstants.S_OK : VSConstants.E_FAIL;
        }

        /// <summary>IConnectionPointContainer: the buffer's events (the language service's source listens to them).</summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = (IConnectionPoint)new ConnectionPointStandIn().Com;
        }
    }

    /// <summary>A connection point of the buffer's events; the stand-in's edits raise none.</summary>
    public partial class ConnectionPointStandIn : StandInObject
    {
        public ConnectionPointStandIn() : base(typeof(IConnectionPoint)) { }

        public void Advise(object pUnkSink, out uint pdwCookie) { pdwCookie = 1; }

        public void Unadvise(uint dwCookie) { }
    }

    /// <summary>A view of a buffer: the caret and the selection.</summary>
    public partial class TextViewStandIn : StandInObject
    {
        public readonly TextLinesStandIn Buffer;
        public readonly List<string> Tips = new List<string>();

        public TextViewStandIn(TextLinesStandIn buffer) : base(typeof(IVsTextView))
        {
            Buffer = buffer;
        }

        public int GetBuffer(out IVsTextLines ppBuffer)
        {
            ppBuffer = (IVsTextLines)Buffer.Com;
            return VSConstants.S_OK;
        }

        public int GetCaretPos(out int piLine, out int piColumn)
        {
            piLine = CaretLine;
            piColumn = CaretColumn;
            return VSConstants.S_OK;
        }

        public int GetSelection(out int piAnchorLine, out int piAnchorCol, out int piEndLine, out int piEndCol)
        {
            piAnchorLine = piEndLine = CaretLine;
            piAnchorCol = piEndCol = CaretColumn;
            return VSConstants.S_OK;
        }

        /// <summary>The editor's tip window: a method tip is shown as the method data describes it.</summary>
        public int UpdateTipWindow(IVsTipWindow pTipWindow, uint dwFlags)
        {
            var window = StandInObject.From<MethodTipWindowStandIn>(pTipWindow);
            if (window != null && window.Data != null)
                Tips.Add(MethodTipText(window.Data));
            return VSConstants.S_OK;
        }

        private static string MethodTipText(IVsMethodData data)
        {
            int method = data.GetCurMethod();
            Func<MethodTextType, string> methodText = type => Marshal.PtrToStringUni(data.GetMethodText(method, type));
            Func<int, ParameterTextType, string> parameterText = (i, type) => Marshal.PtrToStringUni(data.GetParameterText(method, i, type));
            var text = new StringBuilder(methodText(MethodTextType.MTT_NAME) + methodText(MethodTextType.MTT_OPENBRACKET));
            int current = data.GetCurrentParameter(method);
            for (int i = 0; i < data.GetParameterCount(method); i++)
            {
                string name = parameterText(i, ParameterTextType.PTT_NAME);
                text.Append(i > 0 ? methodText(MethodTextType.MTT_DELIMITER) : "").Append(i == current ? "<" + name + ">" : name);
            }
            text.Append(methodText(MethodTextType.MTT_CLOSEBRACKET));
            if (current >= 0 && current < data.GetParameterCount(method))
                text.Append("  -- ").Append((parameterText(current, ParameterTextType.PTT_DESCRIPTION) ?? "").Replace("\n", " / "));
            return text.ToString();
        }
    }

    /// <summary>The editor's method tip window: it shows what its method data describes.</summary>
    public partial class MethodTipWindowStandIn : StandInObject
    {
        public IVsMethodData Data;

        public MethodTipWindowStandIn() : base(typeof(IVsMethodTipWindow), typeof(IVsTipWindow)) { }

        public int SetMethodData(IVsMethodData pMethodData)
        {
            Data = pMethodData;
            return VSConstants.S_OK;
        }

        public int Dismiss()
        {
            Data = null;
            return VSConstants.S_OK;
        }
    }

    /// <summary>SLocalRegistry: creates Visual Studio's own objects by their class id (the editor's tip window).</summary>
    public partial class LocalRegistryStandIn : StandInObject
    {
        public LocalRegistryStandIn() : base(typeof(Microsoft.VisualStudio.Shell.Interop.ILocalRegistry), typeof(Microsoft.VisualStudio.Shell.Interop.ILocalRegistry3)) { }

        public int CreateInstance(Guid clsid, object punkOuter, ref Guid riid, uint dwFlags, out IntPtr ppvObj)
        {
            ppvObj = IntPtr.Zero;
            if (clsid != typeof(VsMethodTipWindowClass).GUID)
                return unchecked((int)0x80040154); // REGDB_E_CLASSNOTREG
            ppvObj = Marshal.GetIUnknownForObject(new MethodTipWindowStandIn().Com);
            return VSConstants.S_OK;
        }

        /// <summary>ILocalRegistry2: Visual Studio's registry root (the DTE's).</summary>
        public int GetLocalRegistryRoot(out string pbstrRoot)
        {
            pbstrRoot = "Software\\Microsoft\\VisualStudio\\17.0";
            return VSConstants.S_OK;
        }
    }
}
