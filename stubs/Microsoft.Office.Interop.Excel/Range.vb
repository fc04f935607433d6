' Stand-in for Microsoft.Office.Interop.Excel.Range (and Interior, Font): one or more rectangles of
' a stand-in sheet, read and changed in the sheet's own cell store. Rows/Columns give the same cells
' seen as rows or columns (enumeration, Count, and Delete removing whole rows or columns).
' AutoFill repeats the source cells over the destination.
Imports System.Collections
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel
    <ComImport, Guid("00020846-0000-0000-C000-000000000046")>
    Public Interface Range
        Inherits IEnumerable
        <Dynamic> Property Value(Optional RangeValueDataType As Object = Nothing) As Object
        Default ReadOnly Property Item(RowIndex As Object, Optional ColumnIndex As Object = Nothing) As Range
        ReadOnly Property Cells As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Columns As Range
        ReadOnly Property EntireRow As Range
        ReadOnly Property EntireColumn As Range
        ReadOnly Property Count As Integer
        ReadOnly Property Row As Integer
        ReadOnly Property Column As Integer
        ReadOnly Property Left As Object
        ReadOnly Property Top As Object
        ReadOnly Property Address(Optional RowAbsolute As Object = Nothing, Optional ColumnAbsolute As Object = Nothing, Optional ReferenceStyle As Object = Nothing, Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String
        ReadOnly Property Worksheet As Worksheet
        ReadOnly Property Interior As Interior
        ReadOnly Property Font As Font
        ReadOnly Property PivotTable As PivotTable
        Property Hidden As Object
        Property ColumnWidth As Object
        Property RowHeight As Object
        Function Delete(Optional Shift As Object = Nothing) As Object
        Function Insert(Optional Shift As Object = Nothing, Optional CopyOrigin As Object = Nothing) As Object
        Function [Select]() As Object
        Function ClearContents() As Object
        Function ClearFormats() As Object
        Function Copy(Optional Destination As Object = Nothing) As Object
        Sub RemoveDuplicates(Optional Columns As Object = Nothing, Optional Header As XlYesNoGuess = XlYesNoGuess.xlNo)
        Function AutoFill(Destination As Range, Optional Type As XlAutoFillType = XlAutoFillType.xlFillDefault) As Object
    End Interface

    Friend Class RangeClass
        Implements Range

        Friend ReadOnly Sheet As WorksheetClass
        Friend ReadOnly Areas As List(Of Area)
        ' 0 cells, 1 rows, 2 columns
        Private ReadOnly View As Integer

        Friend Sub New(sheet As WorksheetClass, areas As List(Of Area), view As Integer)
            Me.Sheet = sheet
            Me.Areas = areas
            Me.View = view
        End Sub

        Private Function Make(f As Func(Of Area, Area), view As Integer) As RangeClass
            Return New RangeClass(Sheet, Areas.Select(f).ToList(), view)
        End Function

        Private Iterator Function CellsOf(a As Area) As IEnumerable(Of Integer())
            For r = a.R1 To a.R2
                For c = a.C1 To a.C2
                    Yield {r, c}
                Next
            Next
        End Function

        ''' <summary>One cell gives its value; more give a 1-based two-dimensional array, as Excel does.</summary>
        Public Property Value(Optional RangeValueDataType As Object = Nothing) As Object Implements Range.Value
            Get
                Dim a = Areas(0)
                If a.Rows = 1 AndAlso a.Cols = 1 Then Return Sheet.GetValue(a.R1, a.C1)
                Dim arr = Array.CreateInstance(GetType(Object), {a.Rows, a.Cols}, {1, 1})
                For Each k In Sheet.KeysIn(a)
                    arr.SetValue(Sheet.Data(k).Value, WorksheetClass.RowOf(k) - a.R1 + 1, WorksheetClass.ColOf(k) - a.C1 + 1)
                Next
                Return arr
            End Get
            Set(v As Object)
                Dim arr = TryCast(v, Array)
                For Each a In Areas
                    For Each rc In CellsOf(a)
                        Dim i = rc(0) - a.R1, j = rc(1) - a.C1
                        Dim x = v
                        If arr IsNot Nothing AndAlso arr.Rank = 1 Then
                            x = If(j < arr.Length, arr.GetValue(arr.GetLowerBound(0) + j), "#N/A")
                        ElseIf arr IsNot Nothing Then
                            x = If(i < arr.GetLength(0) AndAlso j < arr.GetLength(1), arr.GetValue(arr.GetLowerBound(0) + i, arr.GetLowerBound(1) + j), "#N/A")
                        End If
                        Sheet.SetValue(rc(0), rc(1), x)
                    Next
                Next
            End Set
        End Property

        ''' <summary>Cells(row, column) counted from the range's first cell; a column may be letters.</summary>
        Default Public ReadOnly Property Item(RowIndex As Object, Optional ColumnIndex As Object = Nothing) As Range Implements Range.Item
            Get
                Dim a = Areas(0)
                Dim r, c As Integer
                If A1.IsMissing(ColumnIndex) Then
                    Dim n = CInt(RowIndex) - 1
                    If View = 1 Then Return New RangeClass(Sheet, New List(Of Area) From {New Area(a.R1 + n, a.C1, a.R1 + n, a.C2)}, 0)
                    If View = 2 Then Return New RangeClass(Sheet, New List(Of Area) From {New Area(a.R1, a.C1 + n, a.R2, a.C1 + n)}, 0)
                    r = a.R1 + n \ a.Cols : c = a.C1 + n Mod a.Cols
                Else
                    r = a.R1 + CInt(RowIndex) - 1 : c = a.C1 + A1.ColIndex(ColumnIndex) - 1
                End If
                If r < 1 OrElse r > MaxRow OrElse c < 1 OrElse c > MaxCol Then Throw A1.Bad()
                Return New RangeClass(Sheet, New List(Of Area) From {New Area(r, c, r, c)}, 0)
            End Get
        End Property

        Public ReadOnly Property Cells As Range Implements Range.Cells
            Get
                Return New RangeClass(Sheet, Areas, 0)
            End Get
        End Property

        Public ReadOnly Property Rows As Range Implements Range.Rows
            Get
                Return New RangeClass(Sheet, Areas, 1)
            End Get
        End Property

        Public ReadOnly Property Columns As Range Implements Range.Columns
            Get
                Return New RangeClass(Sheet, Areas, 2)
            End Get
        End Property

        Public ReadOnly Property EntireRow As Range Implements Range.EntireRow
            Get
                Return Make(Function(a) New Area(a.R1, 1, a.R2, MaxCol), 1)
            End Get
        End Property

        Public ReadOnly Property EntireColumn As Range Implements Range.EntireColumn
            Get
                Return Make(Function(a) New Area(1, a.C1, MaxRow, a.C2), 2)
            End Get
        End Property

        Public ReadOnly Property Count As Integer Implements Range.Count
            Get
                Return Areas.Sum(Function(a) If(View = 1, a.Rows, If(View = 2, a.Cols, a.Rows * a.Cols)))
            End Get
        End Property

        Public ReadOnly Property Row As Integer Implements Range.Row
            Get
                Return Areas(0).R1
            End Get
        End Property

        Public ReadOnly Property Column As Integer Implements Range.Column
            Get
                Return Areas(0).C1
            End Get
        End Property

        ''' <summary>Points from the sheet's left edge (a width unit of 8.43 is 48 points).</summary>
        Public ReadOnly Property Left As Object Implements Range.Left
            Get
                Dim x As Double = 0
                For c = 1 To Areas(0).C1 - 1
                    x += If(Sheet.ColWidths.ContainsKey(c), Sheet.ColWidths(c), Sheet.StandardWidth) * 48 / 8.43
                Next
                Return x
            End Get
        End Property

        Public ReadOnly Property Top As Object Implements Range.Top
            Get
                Dim y As Double = 0
                For r = 1 To Areas(0).R1 - 1
                    y += If(Sheet.RowHeights.ContainsKey(r), Sheet.RowHeights(r), Sheet.StandardHeight)
                Next
                Return y
            End Get
        End Property

        Public ReadOnly Property Address(Optional RowAbsolute As Object = Nothing, Optional ColumnAbsolute As Object = Nothing, Optional ReferenceStyle As Object = Nothing, Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String Implements Range.Address
            Get
                Dim ra = A1.IsMissing(RowAbsolute) OrElse CBool(RowAbsolute)
                Dim ca = A1.IsMissing(ColumnAbsolute) OrElse CBool(ColumnAbsolute)
                Return String.Join(",", Areas.Select(Function(a) A1.Address(a, ra, ca)))
            End Get
        End Property

        Public ReadOnly Property Worksheet As Worksheet Implements Range.Worksheet
            Get
                Return Sheet
            End Get
        End Property

        Public ReadOnly Property Interior As Interior Implements Range.Interior
            Get
                Return New Interior(Me, False)
            End Get
        End Property

        Public ReadOnly Property Font As Font Implements Range.Font
            Get
                Return New Font(Me)
            End Get
        End Property

        ''' <summary>The pivot table placed at the range's first cell; elsewhere Excel's error.</summary>
        Public ReadOnly Property PivotTable As PivotTable Implements Range.PivotTable
            Get
                Dim p = Sheet.Pivots.FirstOrDefault(Function(t) t.Destination.Areas(0).R1 = Row AndAlso t.Destination.Areas(0).C1 = Column)
                If p Is Nothing Then Throw A1.Bad()
                Return p
            End Get
        End Property

        ''' <summary>Whole rows or whole columns only, as in Excel.</summary>
        Public Property Hidden As Object Implements Range.Hidden
            Get
                Dim a = Areas(0)
                Return If(a.EntireRows, Sheet.HiddenRows.Contains(a.R1), Sheet.HiddenCols.Contains(a.C1))
            End Get
            Set(v As Object)
                For Each a In Areas
                    If Not (a.EntireRows OrElse a.EntireCols) Then Throw A1.Bad()
                    Dim setOf = If(a.EntireRows, Sheet.HiddenRows, Sheet.HiddenCols)
                    For i = If(a.EntireRows, a.R1, a.C1) To If(a.EntireRows, a.R2, a.C2)
                        If CBool(v) Then setOf.Add(i) Else setOf.Remove(i)
                    Next
                Next
            End Set
        End Property

        ''' <summary>On every column of the sheet it sets the standard width.</summary>
        Public Property ColumnWidth As Object Implements Range.ColumnWidth
            Get
                Dim w As Double
                Return If(Sheet.ColWidths.TryGetValue(Column, w), w, Sheet.StandardWidth)
            End Get
            Set(v As Object)
                For Each a In Areas
                    If a.C1 = 1 AndAlso a.C2 = MaxCol Then
                        Sheet.StandardWidth = CDbl(v) : Sheet.ColWidths.Clear()
                    Else
                        For c = a.C1 To a.C2
                            Sheet.ColWidths(c) = CDbl(v)
                        Next
                    End If
                Next
            End Set
        End Property

        ''' <summary>On every row of the sheet it sets the standard height.</summary>
        Public Property RowHeight As Object Implements Range.RowHeight
            Get
                Dim h As Double
                Return If(Sheet.RowHeights.TryGetValue(Row, h), h, Sheet.StandardHeight)
            End Get
            Set(v As Object)
                For Each a In Areas
                    If a.R1 = 1 AndAlso a.R2 = MaxRow Then
                        Sheet.StandardHeight = CDbl(v) : Sheet.RowHeights.Clear()
                    Else
                        For r = a.R1 To a.R2
                            Sheet.RowHeights(r) = CDbl(v)
                        Next
                    End If
                Next
            End Set
        End Property

        ''' <summary>
        ''' Whole rows and columns (and the Rows/Columns views) are removed; other cells shift up or
        ''' left, by the given direction or, without one, up unless the range is taller than wide.
        ''' </summary>
        Public Function Delete(Optional Shift As Object = Nothing) As Object Implements Range.Delete
            For Each a In Areas.OrderByDescending(Function(x) x.R1).ThenByDescending(Function(x) x.C1)
                If View = 1 OrElse a.EntireRows Then
                    Sheet.Shift(True, a.R1, a.R2, 1, MaxCol, -a.Rows)
                ElseIf View = 2 OrElse a.EntireCols Then
                    Sheet.Shift(False, a.C1, a.C2, 1, MaxRow, -a.Cols)
                ElseIf If(A1.IsMissing(Shift), a.Cols >= a.Rows, CInt(Shift) = XlDeleteShiftDirection.xlShiftUp) Then
                    Sheet.Shift(True, a.R1, a.R2, a.C1, a.C2, -a.Rows)
                Else
                    Sheet.Shift(False, a.C1, a.C2, a.R1, a.R2, -a.Cols)
                End If
            Next
            Return True
        End Function

        Public Function Insert(Optional Shift As Object = Nothing, Optional CopyOrigin As Object = Nothing) As Object Implements Range.Insert
            For Each a In Areas
                If View = 1 OrElse a.EntireRows Then
                    Sheet.Shift(True, a.R1, a.R1 - 1, 1, MaxCol, a.Rows)
                ElseIf View = 2 OrElse a.EntireCols Then
                    Sheet.Shift(False, a.C1, a.C1 - 1, 1, MaxRow, a.Cols)
                ElseIf If(A1.IsMissing(Shift), a.Cols >= a.Rows, CInt(Shift) = XlInsertShiftDirection.xlShiftDown) Then
                    Sheet.Shift(True, a.R1, a.R1 - 1, a.C1, a.C2, a.Rows)
                Else
                    Sheet.Shift(False, a.C1, a.C1 - 1, a.R1, a.R2, a.Cols)
                End If
            Next
            Return True
        End Function

        Public Function [Select]() As Object Implements Range.Select
            Sheet.Activate()
            Sheet.Selection = Me
            Return True
        End Function

        Public Function ClearContents() As Object Implements Range.ClearContents
            For Each a In Areas
                For Each k In Sheet.KeysIn(a)
                    Sheet.SetValue(WorksheetClass.RowOf(k), WorksheetClass.ColOf(k), Nothing)
                Next
            Next
            Return True
        End Function

        Public Function ClearFormats() As Object Implements Range.ClearFormats
            For Each a In Areas
                For Each k In Sheet.KeysIn(a)
                    Dim d = Sheet.Data(k)
                    d.Fill = Nothing : d.FontColor = Nothing
                    If d.IsEmpty Then Sheet.Data.Remove(k)
                Next
            Next
            Return True
        End Function

        ''' <summary>Without a destination the range goes to the application's clipboard.</summary>
        Public Function Copy(Optional Destination As Object = Nothing) As Object Implements Range.Copy
            If A1.IsMissing(Destination) Then
                Sheet.Book.App.Clipboard = Me
                Return True
            End If
            Dim a = Areas(0)
            Dim dest = DirectCast(Destination, RangeClass)
            Dim d = dest.Areas(0)
            Dim cells = Sheet.KeysIn(a).Select(Function(k) New With {.R = WorksheetClass.RowOf(k) - a.R1 + d.R1, .C = WorksheetClass.ColOf(k) - a.C1 + d.C1, .D = Sheet.Data(k).Clone()}).ToList()
            For Each k In dest.Sheet.KeysIn(New Area(d.R1, d.C1, d.R1 + a.Rows - 1, d.C1 + a.Cols - 1))
                dest.Sheet.Data.Remove(k)
            Next
            For Each x In cells
                dest.Sheet.Data(WorksheetClass.Key(x.R, x.C)) = x.D
            Next
            Return True
        End Function

        ''' <summary>Keeps the first of the rows equal in the given columns (1-based in the range) and packs the rest up.</summary>
        Public Sub RemoveDuplicates(Optional Columns As Object = Nothing, Optional Header As XlYesNoGuess = XlYesNoGuess.xlNo) Implements Range.RemoveDuplicates
            Dim a = Areas(0)
            Dim cols = If(TypeOf Columns Is Array, DirectCast(Columns, Array).Cast(Of Object)().Select(Function(x) CInt(x)).ToArray(), {CInt(Columns)})
            Dim start = If(Header = XlYesNoGuess.xlYes, a.R1 + 1, a.R1)
            Dim seen As New HashSet(Of String)
            Dim kept As New List(Of Dictionary(Of Integer, CellData))
            For r = start To a.R2
                Dim row = r
                Dim key = String.Join(ChrW(0), cols.Select(Function(c) Convert.ToString(Sheet.GetValue(row, a.C1 + c - 1))))
                Dim rowData As New Dictionary(Of Integer, CellData)
                For c = a.C1 To a.C2
                    Dim d = Sheet.Cell(r, c, False)
                    If d IsNot Nothing Then rowData(c) = d : Sheet.Data.Remove(WorksheetClass.Key(r, c))
                Next
                If seen.Add(key) Then kept.Add(rowData)
            Next
            For i = 0 To kept.Count - 1
                For Each kv In kept(i)
                    Sheet.Data(WorksheetClass.Key(start + i, kv.Key)) = kv.Value
                Next
            Next
        End Sub

        Public Function AutoFill(Destination As Range, Optional Type As XlAutoFillType = XlAutoFillType.xlFillDefault) As Object Implements Range.AutoFill
            Dim s = Areas(0)
            Dim d = DirectCast(Destination, RangeClass).Areas(0)
            For Each rc In CellsOf(d)
                Dim r = s.R1 + ((rc(0) - s.R1) Mod s.Rows + s.Rows) Mod s.Rows
                Dim c = s.C1 + ((rc(1) - s.C1) Mod s.Cols + s.Cols) Mod s.Cols
                If Not s.Contains(rc(0), rc(1)) Then Sheet.SetValue(rc(0), rc(1), Sheet.GetValue(r, c))
            Next
            Return True
        End Function

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Dim list As New List(Of Range)
            For Each a In Areas
                If View = 1 Then
                    For r = a.R1 To a.R2
                        list.Add(New RangeClass(Sheet, New List(Of Area) From {New Area(r, a.C1, r, a.C2)}, 0))
                    Next
                ElseIf View = 2 Then
                    For c = a.C1 To a.C2
                        list.Add(New RangeClass(Sheet, New List(Of Area) From {New Area(a.R1, c, a.R2, c)}, 0))
                    Next
                Else
                    For Each rc In CellsOf(a)
                        list.Add(New RangeClass(Sheet, New List(Of Area) From {New Area(rc(0), rc(1), rc(0), rc(1))}, 0))
                    Next
                End If
            Next
            Return list.GetEnumerator()
        End Function
    End Class

    ''' <summary>Fill colour (an OLE colour number) of a range's cells; white when none is set.</summary>
    Public Class Interior
        Private ReadOnly range As RangeClass
        Private ReadOnly font As Boolean

        Friend Sub New(range As RangeClass, font As Boolean)
            Me.range = range
            Me.font = font
        End Sub

        Public Property Color As Object
            Get
                Dim d = range.Sheet.Cell(range.Row, range.Column, False)
                Dim v = If(d Is Nothing, Nothing, If(font, d.FontColor, d.Fill))
                Return If(v, CObj(If(font, 0.0, 16777215.0)))
            End Get
            Set(v As Object)
                For Each a In range.Areas
                    For r = a.R1 To a.R2
                        For c = a.C1 To a.C2
                            Dim d = range.Sheet.Cell(r, c, True)
                            If font Then d.FontColor = CDbl(v) Else d.Fill = CDbl(v)
                        Next
                    Next
                Next
            End Set
        End Property
    End Class

    ''' <summary>Font colour of a range's cells; black when none is set.</summary>
    Public Class Font
        Private ReadOnly colour As Interior

        Friend Sub New(range As RangeClass)
            colour = New Interior(range, True)
        End Sub

        Public Property Color As Object
            Get
                Return colour.Color
            End Get
            Set(v As Object)
                colour.Color = v
            End Set
        End Property
    End Class
End Namespace
