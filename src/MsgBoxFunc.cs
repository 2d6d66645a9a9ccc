/*
 * Wraps MessageBox.Show in three static helpers that share one rule: an empty text or title is
 * replaced with the same default caption before showing an information box, a yes/no question box
 * or an error box.
 */
using System;
using System.Windows.Forms;



///存放消息函数类  

namespace K3CloudAssistant.Common
{
      /// 存放消息函数类
    public class MsgBoxFunc
    {
        public MsgBoxFunc()
          {
          }    
        ///
        /// OK提示框
        /// 参数1, 消息正文
        /// 参数2, 标题
    public static void ShowMsgBoxOK(string msgText,string msgTitle)
        {
            // Only an exact empty string is replaced; a null argument throws
            // NullReferenceException from Equals, and the same holds in each helper.
            if (msgText.Equals(""))
            {
                msgText = "提示";
            }
            if (msgTitle.Equals(""))
            {
                msgTitle = "提示";
            }
            MessageBox.Show(msgText, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }  

         /// 是否提示框
         /// 参数1, 消息正文
        /// 参数2, 标题
        public static DialogResult ShowMsgBoxYesNo(string msgText,string msgTitle)
        {
            if (msgText.Equals(""))
            {
                msgText = "提示";
            }
            if (msgTitle.Equals(""))
            {
                msgTitle = "提示";
            }
           // Returns DialogResult.Yes or DialogResult.No for the caller to branch on.
           return MessageBox.Show(msgText, msgTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }     
        /// 错误提示框
        /// 参数1, 消息正文
        /// 参数2, 标题
        public static void ShowMsgBoxError(string msgText, string msgTitle)
        {
            if (msgText.Equals(""))
            {
                msgText = "提示";
            }
            if (msgTitle.Equals(""))
            {
                msgTitle = "提示";
            }
             MessageBox.Show(msgText, msgTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

    }
}
