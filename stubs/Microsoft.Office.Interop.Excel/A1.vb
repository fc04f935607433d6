' Stand-in for Microsoft.Office.Interop.Excel: A1 addresses ("B3", "$B$3", "A:C", "2:4", "A1:C5,E:E")
' and the rectangle (Area) a range is made of. Bad addresses fail like Excel's (HRESULT 0x800A03EC).
Imports System.Collections.Generic
Imports System.Runtime.InteropServices
Imports System.Text.RegularExpressions

Namespace Microsoft.Office.Interop.Excel
    Friend Structure Area
        Friend R1, C1, R2, C2 As Integer

        Friend Sub New(r1 As Integer, c1 As Integer, r2 As Integer, c2 As Integer)
            Me.R1 = r1 : Me.C1 = c1 : Me.R2 = r2 : Me.C2 = c2
        End Sub

        Friend ReadOnly Property Rows As Integer
            Get
                Return R2 - R1 + 1
            End Get
        End Property

        Friend ReadOnly Property Cols As Integer
            Get
                Return C2 - C1 + 1
            End Get
        End Property

        Friend ReadOnly Property EntireRows As Boolean
            Get
                Return C1 = 1 AndAlso C2 = A1.MaxCol
            End Get
        End Property

        Friend ReadOnly Property EntireCols As Boolean
            Get
                Return R1 = 1 AndAlso R2 = A1.MaxRow
            End Get
        End Property

        Friend Function Contains(r As Integer, c As Integer) As Boolean
            Return r >= R1 AndAlso r <= R2 AndAlso c >= C1 AndAlso c <= C2
        End Function
    End Structure

    Friend Module A1
        Friend Const MaxRow As Integer = 1048576
        Friend Const MaxCol As Integer = 16384

        Friend Function Bad() As COMException
            Return New COMException("Exception from HRESULT: 0x800A03EC", &H800A03EC)
        End Function

        Friend Function IsMissing(o As Object) As Boolean
            Return o Is Nothing OrElse TypeOf o Is System.Reflection.Missing
        End Function

        Friend Function ColNum(s As String) As Integer
            Dim n = 0
            For Each ch In s.ToUpperInvariant()
                n = n * 26 + (AscW(ch) - 64)
            Next
            Return n
        End Function

        Friend Function ColName(n As Integer) As String
            Dim s = ""
            Do While n > 0
                s = ChrW(65 + (n - 1) Mod 26) & s
                n = (n - 1) \ 26
            Loop
            Return s
        End Function

        ''' <summary>A column given as letters or as a number.</summary>
        Friend Function ColIndex(o As Object) As Integer
            If TypeOf o Is String AndAlso Regex.IsMatch(CStr(o), "^[A-Za-z]+$") Then Return ColNum(CStr(o))
            Return CInt(o)
        End Function

        ' One side of an address: kind 1 a cell, 2 a column, 3 a row.
        Private Function Token(t As String, ByRef r As Integer, ByRef c As Integer) As Integer
            Dim m = Regex.Match(t.Replace("$", ""), "^([A-Za-z]{0,3})([0-9]{0,7})$")
            If Not m.Success OrElse m.Value = "" Then Throw Bad()
            c = If(m.Groups(1).Value = "", 0, ColNum(m.Groups(1).Value))
            r = If(m.Groups(2).Value = "", 0, CInt(m.Groups(2).Value))
            If c > MaxCol OrElse r > MaxRow OrElse (m.Groups(2).Value <> "" AndAlso r < 1) Then Throw Bad()
            Return If(r = 0, 2, If(c = 0, 3, 1))
        End Function

        Friend Function ParseArea(s As String) As Area
            Dim parts = s.Trim().Split(":"c)
            If parts.Length > 2 Then Throw Bad()
            Dim r1, c1, r2, c2 As Integer
            Dim k1 = Token(parts(0), r1, c1)
            Dim k2 = k1
            r2 = r1 : c2 = c1
            If parts.Length = 2 Then k2 = Token(parts(1), r2, c2)
            If k1 <> k2 Then Throw Bad()
            Select Case k1
                Case 2
                    Return New Area(1, Math.Min(c1, c2), MaxRow, Math.Max(c1, c2))
                Case 3
                    Return New Area(Math.Min(r1, r2), 1, Math.Max(r1, r2), MaxCol)
                Case Else
                    Return New Area(Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2))
            End Select
        End Function

        Friend Function Parse(s As String) As List(Of Area)
            If s Is Nothing Then Throw Bad()
            Dim list As New List(Of Area)
            For Each part In s.Split(","c)
                list.Add(ParseArea(part))
            Next
            Return list
        End Function

        Friend Function Address(a As Area, rowAbs As Boolean, colAbs As Boolean) As String
            Dim rd = If(rowAbs, "$", ""), cd = If(colAbs, "$", "")
            If a.EntireCols Then Return cd & ColName(a.C1) & ":" & cd & ColName(a.C2)
            If a.EntireRows Then Return rd & a.R1 & ":" & rd & a.R2
            Dim first = cd & ColName(a.C1) & rd & a.R1
            If a.Rows = 1 AndAlso a.Cols = 1 Then Return first
            Return first & ":" & cd & ColName(a.C2) & rd & a.R2
        End Function
    End Module
End Namespace
