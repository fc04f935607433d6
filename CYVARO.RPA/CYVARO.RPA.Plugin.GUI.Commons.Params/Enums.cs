namespace CYVARO.RPA.Plugin.GUI.Commons.Params
{
    /// <summary>GetRegion's positionType.</summary>
    public enum PositionType
    {
        Client = 1,
        Relative = 2,
        Absolute = 3,
    }

    /// <summary>Where the cursor goes on the element.</summary>
    public enum CursorPos
    {
        Center = 0,
        LeftUpper = 1,
        RightUpper = 2,
        LeftBottom = 3,
        RightBottom = 4,
        Random = 5,
    }

    /// <summary>UiElementClickParams.operateType.</summary>
    public enum MouseClickType
    {
        Simulate = 0,
    }

    /// <summary>SetElementSelect's selectType (1 compares the option text).</summary>
    public enum ElementSelectType
    {
        SelectByIndex = 0,
        SelectByValue = 1,
    }

    /// <summary>SetElementCheck's check.</summary>
    public enum ElementOptionState
    {
        Unchecked = 0,
    }

    /// <summary>SetText's isReplace.</summary>
    public enum ElementTextType
    {
        Replace = 0,
    }

    public enum IsAdditional
    {
        True = 1,
    }

    /// <summary>GetElementSelectExParamModel.selectMode: 0 the current choice, else every option.</summary>
    public enum eSelectMode
    {
        Single = 0,
    }

    /// <summary>GetElementSelectExParamModel.selectType.</summary>
    public enum eSelectContentType
    {
        Index = 0,
        Text = 1,
        Value = 2,
    }
}
