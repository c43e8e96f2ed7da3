using DanteLib.XProtocol.IOProtocol;
using ItemFrame.Protocol;
using MatrixSystemEditor.commom;
using MatrixSystemEditor.Global;
using MatrixSystemEditor.MyMultiTabControl;
using MatrixSystemEditor.MyUserControls.SVMGeneral.Controls;
using MatrixSystemEditor.winAppSystem;
using MatrixSystemEditor.Windows;
using System;
using static MatrixSystemEditor.Global.GlobalVar;

namespace MatrixSystemEditor.common
{
    [Serializable]
    public class IORIO100 : IOCommon
    {
        /// <summary>
        /// The constructor is private, so only code inside this class can create an instance.
        /// </summary>
        private IORIO100()
        {
        }
    }
}
