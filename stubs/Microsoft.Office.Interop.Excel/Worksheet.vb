' Stand-in for Microsoft.Office.Interop.Excel.Worksheet: a sheet of the in-memory Excel, keeping its
' cells (value, fill colour, font colour), hidden rows and columns, row heights and column widths.
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.InteropServices

Namespace Microsoft.Office.Interop.Excel
    <ComImport, Guid("000208D8-0000-0000-C000-000000000046")>
    Public Interface Worksheet
        Property Name As String
        ReadOnly Property Index As Integer
        ReadOnly Property Previous As Worksheet
        ReadOnly Property [Next] As Worksheet
        Sub Move(Optional Before As Object = Nothing, Optional After As Object = Nothing)
        Sub Copy(Optional Before As Object = Nothing, Optional After As Object = Nothing)
        Sub Delete()
        Sub Activate()
        ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range
        ReadOnly Property Cells As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Columns As Range
        ReadOnly Property UsedRange As Range
        ReadOnly Property Shapes As Shapes
        ReadOnly Property AutoFilter As AutoFilter
        ReadOnly Property Application As Application
    End Interface

    Friend Class CellData
        Friend Value As Object
        Friend Fill As Object
        Friend FontColor As Object

        Friend ReadOnly Property IsEmpty As Boolean
            Get
                Return Value Is Nothing AndAlso Fill Is Nothing AndAlso FontColor Is Nothing
            End Get
        End Property

        Friend Function Clone() As CellData
            Return DirectCast(MemberwiseClone(), CellData)
        End Function
    End Class

    Friend Class WorksheetClass
        Implements Worksheet

        Friend ReadOnly Book As Workbook
        Private sheetName As String
        Friend Data As New Dictionary(Of Long, CellData)
        Friend HiddenRows As New HashSet(Of Integer)
        Friend HiddenCols As New HashSet(Of Integer)
        Friend RowHeights As New Dictionary(Of Integer, Double)
        Friend ColWidths As New Dictionary(Of Integer, Double)
        Friend StandardHeight As Double = 15
        Friend StandardWidth As Double = 8.43
        Friend ReadOnly Pivots As New List(Of PivotTable)
        Friend ReadOnly ShapeList As Shapes
        Friend Selection As Range

        Friend Sub New(book As Workbook, name As String)
            Me.Book = book
            sheetName = name
            ShapeList = New Shapes(Me)
        End Sub

        Friend Shared Function Key(r As Integer, c As Integer) As Long
            Return (CLng(r) << 14) Or (c - 1)
        End Function

        Friend Shared Function RowOf(k As Long) As Integer
            Return CInt(k >> 14)
        End Function

        Friend Shared Function ColOf(k As Long) As Integer
            Return CInt(k And 16383) + 1
        End Function

        Friend Function Cell(r As Integer, c As Integer, create As Boolean) As CellData
            Dim d As CellData = Nothing
            If Not Data.TryGetValue(Key(r, c), d) AndAlso create Then
                d = New CellData()
                Data(Key(r, c)) = d
            End If
            Return d
        End Function

        Friend Function GetValue(r As Integer, c As Integer) As Object
            Dim d = Cell(r, c, False)
            Return If(d Is Nothing, Nothing, d.Value)
        End Function

        ''' <summary>Numbers are kept as Double, like Excel; an empty string empties the cell.</summary>
        Friend Sub SetValue(r As Integer, c As Integer, v As Object)
            If TypeOf v Is String AndAlso CStr(v) = "" Then v = Nothing
            If v IsNot Nothing AndAlso Not (TypeOf v Is String OrElse TypeOf v Is Boolean OrElse TypeOf v Is DateTime) Then
                Dim d As Double
                v = If(TypeOf v Is IConvertible AndAlso Double.TryParse(Convert.ToString(v, Globalization.CultureInfo.InvariantCulture), Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, d), CObj(d), CObj(v.ToString()))
            End If
            Dim cd = Cell(r, c, v IsNot Nothing)
            If cd Is Nothing Then Return
            cd.Value = v
            If cd.IsEmpty Then Data.Remove(Key(r, c))
        End Sub

        ''' <summary>The keys of the cells held inside an area.</summary>
        Friend Function KeysIn(a As Area) As List(Of Long)
            Return Data.Keys.Where(Function(k) a.Contains(RowOf(k), ColOf(k))).ToList()
        End Function

        ''' <summary>
        ''' Deletes (delta &lt; 0: indexes first..last are dropped, later ones move back) or inserts
        ''' (last = first - 1, delta &gt; 0: indexes from first on move forward) along rows or columns,
        ''' for the cells whose other index lies in lo..hi.
        ''' </summary>
        Friend Sub Shift(byRows As Boolean, first As Integer, last As Integer, lo As Integer, hi As Integer, delta As Integer)
            Dim moved As New Dictionary(Of Long, CellData)
            Dim max = If(byRows, MaxRow, MaxCol)
            For Each kv In Data
                Dim r = RowOf(kv.Key), c = ColOf(kv.Key)
                Dim idx = If(byRows, r, c), cross = If(byRows, c, r)
                If cross < lo OrElse cross > hi OrElse idx < first Then
                    moved(kv.Key) = kv.Value
                ElseIf idx > last AndAlso idx + delta <= max Then
                    moved(If(byRows, Key(idx + delta, c), Key(r, idx + delta))) = kv.Value
                End If
            Next
            Data = moved
            If lo = 1 AndAlso hi = If(byRows, MaxCol, MaxRow) Then
                Dim move = Function(i As Integer) If(i < first, i, If(i > last, i + delta, 0))
                If byRows Then
                    HiddenRows = New HashSet(Of Integer)(HiddenRows.Select(move).Where(Function(i) i > 0))
                    RowHeights = RowHeights.Where(Function(kv) move(kv.Key) > 0).ToDictionary(Function(kv) move(kv.Key), Function(kv) kv.Value)
                Else
                    HiddenCols = New HashSet(Of Integer)(HiddenCols.Select(move).Where(Function(i) i > 0))
                    ColWidths = ColWidths.Where(Function(kv) move(kv.Key) > 0).ToDictionary(Function(kv) move(kv.Key), Function(kv) kv.Value)
                End If
            End If
        End Sub

        Friend Function ToRange(o As Object) As RangeClass
            If TypeOf o Is RangeClass Then Return DirectCast(o, RangeClass)
            If TypeOf o Is String Then Return New RangeClass(Me, A1.Parse(CStr(o)), 0)
            Throw A1.Bad()
        End Function

        Friend Function Whole(view As Integer) As RangeClass
            Return New RangeClass(Me, New List(Of Area) From {New Area(1, 1, MaxRow, MaxCol)}, view)
        End Function

        Public Property Name As String Implements Worksheet.Name
            Get
                Return sheetName
            End Get
            Set(value As String)
                If String.IsNullOrEmpty(value) OrElse Book.SheetList.Any(Function(s) s IsNot Me AndAlso String.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)) Then
                    Throw New COMException("That name is already taken. Try a different one.", &H800A03EC)
                End If
                sheetName = value
            End Set
        End Property

        Public ReadOnly Property Index As Integer Implements Worksheet.Index
            Get
                Return Book.SheetList.IndexOf(Me) + 1
            End Get
        End Property

        Public ReadOnly Property Previous As Worksheet Implements Worksheet.Previous
            Get
                Return If(Index > 1, Book.SheetList(Index - 2), Nothing)
            End Get
        End Property

        Public ReadOnly Property [Next] As Worksheet Implements Worksheet.Next
            Get
                Return If(Index < Book.SheetList.Count, Book.SheetList(Index), Nothing)
            End Get
        End Property

        ''' <summary>Places a sheet before or after a sheet of the same workbook.</summary>
        Friend Sub Place(sheet As WorksheetClass, before As Object, after As Object)
            Dim target = DirectCast(If(A1.IsMissing(before), after, before), WorksheetClass)
            If target.Book IsNot Book Then Throw A1.Bad()
            Book.SheetList.Remove(sheet)
            Book.SheetList.Insert(Book.SheetList.IndexOf(target) + If(A1.IsMissing(before), 1, 0), sheet)
        End Sub

        Public Sub Move(Optional Before As Object = Nothing, Optional After As Object = Nothing) Implements Worksheet.Move
            If A1.IsMissing(Before) AndAlso A1.IsMissing(After) Then Throw A1.Bad()
            If Before Is Me OrElse After Is Me Then Return
            Place(Me, Before, After)
        End Sub

        ''' <summary>The copy is named like Excel's ("Sheet1 (2)") and becomes the active sheet.</summary>
        Public Sub Copy(Optional Before As Object = Nothing, Optional After As Object = Nothing) Implements Worksheet.Copy
            If A1.IsMissing(Before) AndAlso A1.IsMissing(After) Then Throw A1.Bad()
            Dim n = 2
            Do While Book.SheetList.Any(Function(s) String.Equals(s.Name, sheetName & " (" & n & ")", StringComparison.OrdinalIgnoreCase))
                n += 1
            Loop
            Dim copy As New WorksheetClass(Book, sheetName & " (" & n & ")") With {
                .Data = Data.ToDictionary(Function(kv) kv.Key, Function(kv) kv.Value.Clone()),
                .HiddenRows = New HashSet(Of Integer)(HiddenRows), .HiddenCols = New HashSet(Of Integer)(HiddenCols),
                .RowHeights = New Dictionary(Of Integer, Double)(RowHeights), .ColWidths = New Dictionary(Of Integer, Double)(ColWidths),
                .StandardHeight = StandardHeight, .StandardWidth = StandardWidth}
            Book.SheetList.Add(copy)
            Place(copy, Before, After)
            copy.Activate()
        End Sub

        ''' <summary>A workbook keeps at least one sheet, as in Excel.</summary>
        Public Sub Delete() Implements Worksheet.Delete
            If Book.SheetList.Count = 1 Then Throw New COMException("A workbook must contain at least one visible worksheet.", &H800A03EC)
            Dim i = Index
            Book.SheetList.Remove(Me)
            If Book.Active Is Me Then Book.Active = Book.SheetList(Math.Min(i, Book.SheetList.Count) - 1)
        End Sub

        Public Sub Activate() Implements Worksheet.Activate
            Book.Active = Me
        End Sub

        Public ReadOnly Property Range(Cell1 As Object, Optional Cell2 As Object = Nothing) As Range Implements Worksheet.Range
            Get
                If A1.IsMissing(Cell2) Then Return ToRange(Cell1)
                Dim a = ToRange(Cell1).Areas(0), b = ToRange(Cell2).Areas(0)
                Return New RangeClass(Me, New List(Of Area) From {
                    New Area(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2))}, 0)
            End Get
        End Property

        Public ReadOnly Property Cells As Range Implements Worksheet.Cells
            Get
                Return Whole(0)
            End Get
        End Property

        Public ReadOnly Property Rows As Range Implements Worksheet.Rows
            Get
                Return Whole(1)
            End Get
        End Property

        Public ReadOnly Property Columns As Range Implements Worksheet.Columns
            Get
                Return Whole(2)
            End Get
        End Property

        ''' <summary>The box around every cell holding a value or a format; A1 on an empty sheet.</summary>
        Public ReadOnly Property UsedRange As Range Implements Worksheet.UsedRange
            Get
                Dim a = New Area(1, 1, 1, 1)
                If Data.Count > 0 Then
                    a = New Area(Data.Keys.Min(Function(k) RowOf(k)), Data.Keys.Min(Function(k) ColOf(k)),
                                 Data.Keys.Max(Function(k) RowOf(k)), Data.Keys.Max(Function(k) ColOf(k)))
                End If
                Return New RangeClass(Me, New List(Of Area) From {a}, 0)
            End Get
        End Property

        Public ReadOnly Property Shapes As Shapes Implements Worksheet.Shapes
            Get
                Return ShapeList
            End Get
        End Property

        ''' <summary>No member of the stand-in turns a filter on, so a sheet has none.</summary>
        Public ReadOnly Property AutoFilter As AutoFilter Implements Worksheet.AutoFilter
            Get
                Return Nothing
            End Get
        End Property

        Public ReadOnly Property Application As Application Implements Worksheet.Application
            Get
                Return Book.App
            End Get
        End Property
    End Class
End Namespace
