namespace MatrixSystemEditor
{
    /// <summary>
    /// Empty class. The comment after it lists the Language and Tag pairs used by the Language
    /// combo.
    /// </summary>
    class 说明
    {
    }
}
/* Language = "en-US";Tag="en-US"   Language = "zh-US";Tag="zh-US"*/
