/*
 * Result object returned by checks and installs. It holds two flags, IsSuccessful and WorkStatus,
 * that callers test together, an error string that starts empty and a message list created on
 * first use. LabelWrap helpers break long text into lines that are indented by six spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace K3CloudAssistant.Common
{
    public class WorkResult
    {
        private string m_errorMessage = "";
        private bool m_isSuccessful;
        private List<string> m_message;
        private bool m_workStatus;

        /// <summary>
        /// Drops carriage returns, splits on newlines and wraps each trimmed line. It rejoins the
        /// lines with a newline plus six spaces, so new lines get the same indent as wrapped
        /// pieces.
        /// </summary>
        public string LabelWrap(string labelText, int flag = 65)
        {
            var lines = labelText.Trim().Replace("\r", "").Split('\n');

            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = LabelWrapContent(lines[i].Trim(), flag);
            }
            return string.Join("\n      ", lines);
        }

        /// <summary>
        /// Inserts a newline plus six spaces after every flag characters, working from the end so
        /// earlier insert positions stay valid. For 140 characters with flag 65, num = 139 / 65 =
        /// 2, and breaks go in at 130 then 65, giving pieces of 65, 65 and 10. Exactly 65
        /// characters gives num 0 and no break.
        /// </summary>
        public string LabelWrapContent(string labelText, int flag = 65)
        {
            var text = labelText;
            if (!string.IsNullOrEmpty(text))
            {
                var len = text.Length;
                var num = (len - 1) / flag;
                for (int i = num; i >= 1; i--)
                {
                    text = text.Insert(i * flag, "\n      ");
                }
            }
            return text;
        }

        public string DetailMessage { get; set; }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set { m_errorMessage = value; }
        }

        public string FID { get; set; }

        public bool IsSuccessful
        {
            get { return m_isSuccessful; }
            set { m_isSuccessful = value; }
        }

        /// <summary>
        /// Created on first read, so Add and Clear work on a fresh result. Setting it to null only
        /// makes the next read create a new empty list.
        /// </summary>
        public List<string> Message
        {
            get
            {
                if (m_message == null)
                {
                    m_message = new List<string>();
                }
                return m_message;
            }
            set { m_message = value; }
        }

        public bool WorkStatus
        {
            get { return m_workStatus; }
            set { m_workStatus = value; }
        }
    }
}
