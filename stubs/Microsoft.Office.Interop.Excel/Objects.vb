' Stand-in for Microsoft.Office.Interop.Excel's Shapes/Shape, AutoFilter/Filters/Filter and the
' pivot objects (PivotCaches, PivotCache, PivotTable, PivotFields, PivotField). Pictures are kept in
' the sheet's memory only (not written to the file). A pivot table keeps its settings and fields;
' no pivot values are computed.
Imports System.Collections
Imports System.Collections.Generic
Imports System.Linq
Imports System.Runtime.CompilerServices
Imports Microsoft.Office.Core

Namespace Microsoft.Office.Interop.Excel
    Public Class Shapes
        Implements IEnumerable

        Private ReadOnly sheet As WorksheetClass
        Private ReadOnly list As New List(Of Shape)
        Private counter As Integer

        Friend Sub New(sheet As WorksheetClass)
            Me.sheet = sheet
        End Sub

        ''' <summary>Reads the picture file; the shape is named "Picture N" like Excel's.</summary>
        Public Function AddPicture(Filename As String, LinkToFile As MsoTriState, SaveWithDocument As MsoTriState, Left As Single, Top As Single, Width As Single, Height As Single) As Shape
            counter += 1
            Dim s As New Shape(Me, "Picture " & counter, IO.File.ReadAllBytes(Filename)) With {.Left = Left, .Top = Top, .Width = Width, .Height = Height}
            list.Add(s)
            Return s
        End Function

        Friend Sub Remove(s As Shape)
            list.Remove(s)
        End Sub

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return list.ToList().GetEnumerator()
        End Function
    End Class

    Public Class Shape
        Private ReadOnly owner As Shapes
        Friend ReadOnly Picture As Byte()

        Friend Sub New(owner As Shapes, name As String, picture As Byte())
            Me.owner = owner
            Me.Name = name
            Me.Picture = picture
        End Sub

        Public Property Name As String
        Public Property Left As Single
        Public Property Top As Single
        Public Property Width As Single
        Public Property Height As Single

        Public Sub Delete()
            owner.Remove(Me)
        End Sub
    End Class

    Public Class AutoFilter
        Friend Sub New()
        End Sub

        Public ReadOnly Property Filters As New Filters()
    End Class

    Public Class Filters
        Implements IEnumerable

        Friend ReadOnly List As New List(Of Filter)

        Friend Sub New()
        End Sub

        Public ReadOnly Property Count As Integer
            Get
                Return List.Count
            End Get
        End Property

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return List.GetEnumerator()
        End Function
    End Class

    Public Class Filter
        Friend Sub New()
        End Sub

        <Dynamic> Public Property Criteria1 As Object
        <Dynamic> Public Property Criteria2 As Object
        Public Property [On] As Boolean
        Public Property [Operator] As XlAutoFilterOperator
    End Class

    Public Class PivotCaches
        Private ReadOnly book As Workbook

        Friend Sub New(book As Workbook)
            Me.book = book
        End Sub

        Public Function Create(SourceType As XlPivotTableSourceType, Optional SourceData As Object = Nothing, Optional Version As Object = Nothing) As PivotCache
            Return New PivotCache(book, SourceType, SourceData)
        End Function
    End Class

    Public Class PivotCache
        Private ReadOnly book As Workbook
        Friend ReadOnly SourceData As Object

        Friend Sub New(book As Workbook, sourceType As XlPivotTableSourceType, sourceData As Object)
            Me.book = book
            Me.SourceType = sourceType
            Me.SourceData = sourceData
        End Sub

        Public ReadOnly Property SourceType As XlPivotTableSourceType

        ''' <summary>The table is placed at the destination (a range, or an address on the active sheet).</summary>
        Public Function CreatePivotTable(TableDestination As Object, Optional TableName As Object = Nothing, Optional ReadData As Object = Nothing, Optional DefaultVersion As Object = Nothing) As PivotTable
            Dim dest = If(TypeOf TableDestination Is RangeClass, DirectCast(TableDestination, RangeClass), book.Active.ToRange(TableDestination))
            Dim p As New PivotTable(Me, dest) With {
                .Name = If(A1.IsMissing(TableName), "PivotTable" & (dest.Sheet.Pivots.Count + 1), CStr(TableName)),
                .SourceData = SourceData,
                .Version = If(A1.IsMissing(DefaultVersion), XlPivotTableVersionList.xlPivotTableVersionCurrent, CType(DefaultVersion, XlPivotTableVersionList))}
            dest.Sheet.Pivots.Add(p)
            Return p
        End Function
    End Class

    Public Class PivotTable
        Private ReadOnly cache As PivotCache
        Friend ReadOnly Destination As RangeClass
        Private ReadOnly fields As New PivotFields()

        Friend Sub New(cache As PivotCache, destination As RangeClass)
            Me.cache = cache
            Me.Destination = destination
        End Sub

        Public Property Name As String
        Public Property SourceData As Object
        Public Property Version As XlPivotTableVersionList
        Public Property ColumnGrand As Boolean = True
        Public Property RowGrand As Boolean = True
        Public Property SubtotalHiddenPageItems As Boolean
        Public Property InGridDropZones As Boolean
        Public Property LayoutRowDefault As XlLayoutRowType
        Public Property DisplayFieldCaptions As Boolean = True
        Public Property ShowDrillIndicators As Boolean = True
        Public Property SortUsingCustomLists As Boolean = True
        Public Property DisplayContextTooltips As Boolean = True
        Public Property DisplayImmediateItems As Boolean = True
        Public Property FieldListSortAscending As Boolean
        Public Property ShowValuesRow As Boolean

        Public Function PivotCache() As PivotCache
            Return cache
        End Function

        Public Function PivotFields(Optional Index As Object = Nothing) As PivotFields
            Return fields
        End Function

        Private Function Add(names As Object, orientation As XlPivotFieldOrientation) As PivotField
            Dim first As PivotField = Nothing
            If A1.IsMissing(names) Then Return Nothing
            For Each n In If(TypeOf names Is String, {CStr(names)}, DirectCast(names, IEnumerable).Cast(Of Object)().Select(Function(o) CStr(o)))
                Dim f As New PivotField() With {.Name = n, .Caption = n, .Orientation = orientation}
                fields.List.Add(f)
                If first Is Nothing Then first = f
            Next
            Return first
        End Function

        ''' <summary>Adds row, column and page fields; gives back the first one added.</summary>
        Public Function AddFields(Optional RowFields As Object = Nothing, Optional ColumnFields As Object = Nothing, Optional PageFields As Object = Nothing, Optional AddToTable As Object = Nothing) As PivotField
            Dim r = Add(RowFields, XlPivotFieldOrientation.xlRowField)
            Dim c = Add(ColumnFields, XlPivotFieldOrientation.xlColumnField)
            Dim p = Add(PageFields, XlPivotFieldOrientation.xlPageField)
            Return If(r, If(c, p))
        End Function

        Public Function AddDataField(Field As Object, Optional Caption As Object = Nothing, Optional [Function] As Object = Nothing) As PivotField
            Dim f = Add(If(TypeOf Field Is PivotField, DirectCast(Field, PivotField).Name, Field), XlPivotFieldOrientation.xlDataField)
            If TypeOf Caption Is String Then f.Caption = CStr(Caption)
            Return f
        End Function
    End Class

    Public Class PivotFields
        Implements IEnumerable

        Friend ReadOnly List As New List(Of PivotField)

        Friend Sub New()
        End Sub

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return List.GetEnumerator()
        End Function
    End Class

    Public Class PivotField
        Private page As Object

        Friend Sub New()
        End Sub

        Public Property Name As String
        Public Property Caption As String
        Public Property Orientation As XlPivotFieldOrientation
        Public Property ShowAllItems As Boolean
        Public Property Formula As String
        Public Property Calculation As XlPivotFieldCalculation = XlPivotFieldCalculation.xlNoAdditionalCalculation
        Public Property EnableMultiplePageItems As Boolean
        Public ReadOnly Property DataRange As Range

        ''' <summary>The page item shown by a page field.</summary>
        Default Public Property Item(Index As Object) As Object
            Get
                Return page
            End Get
            Set(value As Object)
                page = value
            End Set
        End Property
    End Class
End Namespace
