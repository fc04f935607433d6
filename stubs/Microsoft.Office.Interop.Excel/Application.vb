' Stand-in for Microsoft.Office.Interop.Excel.Application (the Excel host itself), Workbooks,
' Workbook, Sheets and WorksheetFunction: an in-memory Excel application. Workbooks are written to
' and read from .xlsx files through ClosedXML (values, fill and font colours, hidden rows and
' columns, heights, widths, sheet order, the active sheet, workbook protection). ClosedXML cannot
' encrypt, so the open and write passwords are kept in the file's custom properties and checked
' when the file is opened again.
Imports System.Collections
Imports System.Collections.Generic
Imports System.Drawing
Imports System.Linq
Imports System.Runtime.InteropServices
Imports ClosedXML.Excel

Namespace Microsoft.Office.Interop.Excel
    <ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(GetType(ApplicationClass))>
    Public Interface Application
        Property Visible As Boolean
        Property WindowState As XlWindowState
        ReadOnly Property Workbooks As Workbooks
        Property Caption As String
        ReadOnly Property WorksheetFunction As WorksheetFunction
        ReadOnly Property Hwnd As Integer
    End Interface

    Public Class ApplicationClass
        Implements Application

        Private ReadOnly books As Workbooks
        Friend Clipboard As Range
        Friend BookCount As Integer

        Public Sub New()
            books = New Workbooks(Me)
            Caption = "Microsoft Excel"
            WindowState = XlWindowState.xlNormal
        End Sub

        Public Property Visible As Boolean Implements Application.Visible
        Public Property WindowState As XlWindowState Implements Application.WindowState
        Public Property Caption As String Implements Application.Caption

        Public ReadOnly Property Workbooks As Workbooks Implements Application.Workbooks
            Get
                Return books
            End Get
        End Property

        Public ReadOnly Property WorksheetFunction As WorksheetFunction Implements Application.WorksheetFunction
            Get
                Return New WorksheetFunction()
            End Get
        End Property

        ''' <summary>An in-memory application has no window: 0.</summary>
        Public ReadOnly Property Hwnd As Integer Implements Application.Hwnd
            Get
                Return 0
            End Get
        End Property
    End Class

    Public Class WorksheetFunction
        Friend Sub New()
        End Sub

        ''' <summary>A list becomes one column; a table is turned over. The result is 1-based.</summary>
        Public Function Transpose(Arg1 As Object) As Object
            Dim a = DirectCast(Arg1, Array)
            Dim rows = If(a.Rank = 1, 1, a.GetLength(0)), cols = If(a.Rank = 1, a.Length, a.GetLength(1))
            Dim t = Array.CreateInstance(GetType(Object), {cols, rows}, {1, 1})
            For i = 0 To rows - 1
                For j = 0 To cols - 1
                    t.SetValue(If(a.Rank = 1, a.GetValue(a.GetLowerBound(0) + j), a.GetValue(a.GetLowerBound(0) + i, a.GetLowerBound(1) + j)), j + 1, i + 1)
                Next
            Next
            Return t
        End Function
    End Class

    Public Class Workbooks
        Implements IEnumerable

        Private ReadOnly app As ApplicationClass
        Friend ReadOnly List As New List(Of Workbook)

        Friend Sub New(app As ApplicationClass)
            Me.app = app
        End Sub

        Public ReadOnly Property Count As Integer
            Get
                Return List.Count
            End Get
        End Property

        ''' <summary>A new workbook "BookN" with one sheet "Sheet1".</summary>
        Public Function Add(Optional Template As Object = Nothing) As Workbook
            app.BookCount += 1
            Dim wb As New Workbook(app, "Book" & app.BookCount)
            wb.SheetList.Add(New WorksheetClass(wb, "Sheet1"))
            wb.Active = wb.SheetList(0)
            List.Add(wb)
            Return wb
        End Function

        ''' <summary>A file already open in this application is given back as it is.</summary>
        Public Function Open(Filename As String, Optional UpdateLinks As Object = Nothing, Optional [ReadOnly] As Object = Nothing, Optional Format As Object = Nothing, Optional Password As Object = Nothing, Optional WriteResPassword As Object = Nothing, Optional IgnoreReadOnlyRecommended As Object = Nothing, Optional Origin As Object = Nothing, Optional Delimiter As Object = Nothing, Optional Editable As Object = Nothing, Optional Notify As Object = Nothing, Optional Converter As Object = Nothing, Optional AddToMru As Object = Nothing, Optional Local As Object = Nothing, Optional CorruptLoad As Object = Nothing) As Workbook
            Dim full = IO.Path.GetFullPath(Filename)
            Dim already = List.FirstOrDefault(Function(b) String.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase))
            If already IsNot Nothing Then Return already
            If Not IO.File.Exists(full) Then Throw New COMException("'" & full & "' could not be found.", &H800A03EC)
            Dim wb = Workbook.Read(app, full, If(A1.IsMissing(Password), Nothing, CStr(Password)), If(A1.IsMissing(WriteResPassword), Nothing, CStr(WriteResPassword)))
            List.Add(wb)
            Return wb
        End Function

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return List.ToList().GetEnumerator()
        End Function
    End Class

    Public Interface _Workbook
        Sub Close(Optional SaveChanges As Object = Nothing, Optional Filename As Object = Nothing, Optional RouteWorkbook As Object = Nothing)
    End Interface

    Public Class Workbook
        Implements _Workbook

        Private Const OpenPasswordProperty As String = "StandIn.OpenPassword"
        Private Const WritePasswordProperty As String = "StandIn.WritePassword"
        Friend ReadOnly App As ApplicationClass
        Friend ReadOnly SheetList As New List(Of WorksheetClass)
        Friend Active As WorksheetClass
        Private file As String
        Private ReadOnly bookName As String
        Private protection As String
        Private vba As Microsoft.Vbe.Interop.VBProject

        Friend Sub New(app As ApplicationClass, name As String)
            Me.App = app
            bookName = name
        End Sub

        Public Property Password As String
        Public Property WritePassword As String

        Public ReadOnly Property Worksheets As Sheets
            Get
                Return New Sheets(Me)
            End Get
        End Property

        Public ReadOnly Property ActiveSheet As Worksheet
            Get
                Return Active
            End Get
        End Property

        Public ReadOnly Property Path As String
            Get
                Return If(file Is Nothing, "", IO.Path.GetDirectoryName(file))
            End Get
        End Property

        Public ReadOnly Property Name As String
            Get
                Return If(file Is Nothing, bookName, IO.Path.GetFileName(file))
            End Get
        End Property

        Public ReadOnly Property FullName As String
            Get
                Return If(file, bookName)
            End Get
        End Property

        Public ReadOnly Property Application As Application
            Get
                Return App
            End Get
        End Property

        Public ReadOnly Property VBProject As Microsoft.Vbe.Interop.VBProject
            Get
                If vba Is Nothing Then vba = New Microsoft.Vbe.Interop.VBProject()
                Return vba
            End Get
        End Property

        Public Function PivotCaches() As PivotCaches
            Return New PivotCaches(Me)
        End Function

        Public Sub Protect(Optional Password As Object = Nothing, Optional [Structure] As Object = Nothing, Optional Windows As Object = Nothing)
            protection = If(A1.IsMissing(Password), "", CStr(Password))
        End Sub

        ''' <summary>A workbook never saved has no file to save to.</summary>
        Public Sub Save()
            If file Is Nothing Then Throw New COMException("The workbook has not been saved yet.", &H800A03EC)
            Write(file)
        End Sub

        Public Sub SaveAs(Optional Filename As Object = Nothing, Optional FileFormat As Object = Nothing, Optional Password As Object = Nothing, Optional WriteResPassword As Object = Nothing, Optional ReadOnlyRecommended As Object = Nothing, Optional CreateBackup As Object = Nothing, Optional AccessMode As XlSaveAsAccessMode = XlSaveAsAccessMode.xlNoChange, Optional ConflictResolution As Object = Nothing, Optional AddToMru As Object = Nothing, Optional TextCodepage As Object = Nothing, Optional TextVisualLayout As Object = Nothing, Optional Local As Object = Nothing)
            If Not A1.IsMissing(Password) Then Me.Password = CStr(Password)
            If Not A1.IsMissing(WriteResPassword) Then WritePassword = CStr(WriteResPassword)
            Dim full = IO.Path.GetFullPath(CStr(Filename))
            Write(full)
            file = full
        End Sub

        Public Sub Close(Optional SaveChanges As Object = Nothing, Optional Filename As Object = Nothing, Optional RouteWorkbook As Object = Nothing) Implements _Workbook.Close
            If Not A1.IsMissing(SaveChanges) AndAlso CBool(SaveChanges) Then Save()
            App.Workbooks.List.Remove(Me)
        End Sub

        Private Shared Function ToOle(c As XLColor) As Object
            If c Is Nothing OrElse c.ColorType <> XLColorType.Color Then Return Nothing
            Return CDbl(ColorTranslator.ToOle(c.Color))
        End Function

        Private Sub Write(path As String)
            Using x As New XLWorkbook()
                For Each s In SheetList
                    Dim w = x.AddWorksheet(s.Name)
                    w.ColumnWidth = s.StandardWidth
                    w.RowHeight = s.StandardHeight
                    For Each kv In s.Data
                        Dim cell = w.Cell(WorksheetClass.RowOf(kv.Key), WorksheetClass.ColOf(kv.Key))
                        If kv.Value.Value IsNot Nothing Then cell.Value = XLCellValue.FromObject(kv.Value.Value)
                        If kv.Value.Fill IsNot Nothing Then cell.Style.Fill.BackgroundColor = XLColor.FromColor(ColorTranslator.FromOle(CInt(kv.Value.Fill)))
                        If kv.Value.FontColor IsNot Nothing Then cell.Style.Font.FontColor = XLColor.FromColor(ColorTranslator.FromOle(CInt(kv.Value.FontColor)))
                    Next
                    For Each r In s.HiddenRows
                        w.Row(r).Hide()
                    Next
                    For Each c In s.HiddenCols
                        w.Column(c).Hide()
                    Next
                    For Each kv In s.RowHeights
                        w.Row(kv.Key).Height = kv.Value
                    Next
                    For Each kv In s.ColWidths
                        w.Column(kv.Key).Width = kv.Value
                    Next
                    If s Is Active Then w.SetTabActive()
                Next
                If Not String.IsNullOrEmpty(Password) Then x.CustomProperties.Add(OpenPasswordProperty, Password)
                If Not String.IsNullOrEmpty(WritePassword) Then x.CustomProperties.Add(WritePasswordProperty, WritePassword)
                If protection IsNot Nothing Then x.Protect(protection)
                x.SaveAs(path)
            End Using
        End Sub

        Friend Shared Function Read(app As ApplicationClass, path As String, password As String, writePassword As String) As Workbook
            Using x As New XLWorkbook(path)
                Dim stored = Function(n As String) If(x.CustomProperties.Any(Function(p) p.Name = n), CStr(x.CustomProperty(n).Value), Nothing)
                Dim openPwd = stored(OpenPasswordProperty), writePwd = stored(WritePasswordProperty)
                If openPwd IsNot Nothing AndAlso openPwd <> password Then Throw New COMException("The password you supplied is not correct.", &H800A03EC)
                If writePwd IsNot Nothing AndAlso writePassword IsNot Nothing AndAlso writePwd <> writePassword Then Throw New COMException("The password you supplied is not correct.", &H800A03EC)
                Dim wb As New Workbook(app, IO.Path.GetFileName(path)) With {.file = path, .Password = openPwd, .WritePassword = writePwd}
                Dim defaultFont = x.Style.Font.FontColor
                For Each w In x.Worksheets
                    Dim s As New WorksheetClass(wb, w.Name) With {.StandardWidth = w.ColumnWidth, .StandardHeight = w.RowHeight}
                    For Each cell In w.CellsUsed(XLCellsUsedOptions.All)
                        Dim d = s.Cell(cell.Address.RowNumber, cell.Address.ColumnNumber, True)
                        Dim v = cell.Value
                        d.Value = If(v.IsBlank, Nothing, If(v.IsNumber, CObj(v.GetNumber()), If(v.IsBoolean, CObj(v.GetBoolean()), If(v.IsDateTime, CObj(v.GetDateTime()), CObj(v.ToString())))))
                        If cell.Style.Fill.PatternType <> XLFillPatternValues.None Then d.Fill = ToOle(cell.Style.Fill.BackgroundColor)
                        If Not cell.Style.Font.FontColor.Equals(defaultFont) Then d.FontColor = ToOle(cell.Style.Font.FontColor)
                        If d.IsEmpty Then s.Data.Remove(WorksheetClass.Key(cell.Address.RowNumber, cell.Address.ColumnNumber))
                    Next
                    For Each r In w.Rows()
                        If r.IsHidden Then s.HiddenRows.Add(r.RowNumber())
                        If r.Height <> w.RowHeight Then s.RowHeights(r.RowNumber()) = r.Height
                    Next
                    For Each c In w.Columns()
                        If c.IsHidden Then s.HiddenCols.Add(c.ColumnNumber())
                        If c.Width <> w.ColumnWidth Then s.ColWidths(c.ColumnNumber()) = c.Width
                    Next
                    wb.SheetList.Add(s)
                    If w.TabActive Then wb.Active = s
                Next
                If wb.Active Is Nothing Then wb.Active = wb.SheetList(0)
                If x.IsProtected Then wb.protection = ""
                Return wb
            End Using
        End Function
    End Class

    Public Class Sheets
        Implements IEnumerable

        Private ReadOnly book As Workbook

        Friend Sub New(book As Workbook)
            Me.book = book
        End Sub

        Public ReadOnly Property Count As Integer
            Get
                Return book.SheetList.Count
            End Get
        End Property

        ''' <summary>By 1-based index or by name (any case); otherwise Excel's bad-index error.</summary>
        Default Public ReadOnly Property Item(Index As Object) As Worksheet
            Get
                Dim s As WorksheetClass
                If TypeOf Index Is String Then
                    s = book.SheetList.FirstOrDefault(Function(w) String.Equals(w.Name, CStr(Index), StringComparison.OrdinalIgnoreCase))
                Else
                    Dim i = CInt(Index)
                    s = If(i >= 1 AndAlso i <= book.SheetList.Count, book.SheetList(i - 1), Nothing)
                End If
                If s Is Nothing Then Throw New COMException("Invalid index.", &H8002000B)
                Return s
            End Get
        End Property

        ''' <summary>A new sheet "SheetN" before the active sheet (or where asked); it becomes active.</summary>
        Public Function Add(Optional Before As Object = Nothing, Optional After As Object = Nothing, Optional Count As Object = Nothing, Optional Type As Object = Nothing) As Worksheet
            Dim n = 1
            Do While book.SheetList.Any(Function(w) String.Equals(w.Name, "Sheet" & n, StringComparison.OrdinalIgnoreCase))
                n += 1
            Loop
            Dim s As New WorksheetClass(book, "Sheet" & n)
            book.SheetList.Add(s)
            If A1.IsMissing(Before) AndAlso A1.IsMissing(After) Then Before = book.Active
            s.Place(s, Before, After)
            s.Activate()
            Return s
        End Function

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return book.SheetList.ToList().GetEnumerator()
        End Function
    End Class
End Namespace
