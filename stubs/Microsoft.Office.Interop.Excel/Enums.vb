' Stand-in for Microsoft.Office.Interop.Excel: the enumerations VisualExcel uses, with Excel's values.
Namespace Microsoft.Office.Interop.Excel
    Public Enum XlWindowState
        xlMaximized = -4137
        xlMinimized = -4140
        xlNormal = -4143
    End Enum

    Public Enum XlSaveAsAccessMode
        xlExclusive = 3
        xlNoChange = 1
        xlShared = 2
    End Enum

    Public Enum XlReferenceStyle
        xlA1 = 1
        xlR1C1 = -4150
    End Enum

    Public Enum XlDeleteShiftDirection
        xlShiftToLeft = -4159
        xlShiftUp = -4162
    End Enum

    Public Enum XlInsertShiftDirection
        xlShiftDown = -4121
        xlShiftToRight = -4161
    End Enum

    Public Enum XlYesNoGuess
        xlGuess = 0
        xlYes = 1
        xlNo = 2
    End Enum

    Public Enum XlAutoFillType
        xlFillDefault = 0
        xlFillCopy = 1
        xlFillSeries = 2
    End Enum

    Public Enum XlAutoFilterOperator
        xlAnd = 1
        xlOr = 2
    End Enum

    Public Enum XlPivotTableSourceType
        xlDatabase = 1
        xlExternal = 2
        xlConsolidation = 3
        xlScenario = 4
        xlPivotTable = -4148
    End Enum

    Public Enum XlLayoutRowType
        xlCompactRow = 0
        xlTabularRow = 1
        xlOutlineRow = 2
    End Enum

    Public Enum XlPivotFieldOrientation
        xlHidden = 0
        xlRowField = 1
        xlColumnField = 2
        xlPageField = 3
        xlDataField = 4
    End Enum

    Public Enum XlPivotFieldCalculation
        xlNoAdditionalCalculation = -4143
        xlDifferenceFrom = 2
        xlPercentOf = 3
    End Enum

    Public Enum XlPivotTableVersionList
        xlPivotTableVersionCurrent = -1
        xlPivotTableVersion2000 = 0
        xlPivotTableVersion10 = 1
        xlPivotTableVersion11 = 2
        xlPivotTableVersion12 = 3
        xlPivotTableVersion14 = 4
        xlPivotTableVersion15 = 5
    End Enum
End Namespace
