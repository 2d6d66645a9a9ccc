/*
 * Wraps one log4net logger, named after LogHelper, for the whole program. The static constructor
 * configures log4net once, on first use of any member, before the logger is fetched.
 */
using System;
using log4net;
using log4net.Config;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 日志帮助类，写入log4net（配置取自程序的.config中的log4net节）
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog m_log;

        static LogHelper()
        {
            XmlConfigurator.Configure();
            m_log = LogManager.GetLogger(typeof(LogHelper));
        }

        public static void Debug(string sMessage)
        {
            m_log.Debug(sMessage);
        }

        public static void Info(string sMessage)
        {
            m_log.Info(sMessage);
        }

        public static void Error(string sMessage)
        {
            m_log.Error(sMessage);
        }

        public static void Error(string sMessage, Exception ex)
        {
            m_log.Error(sMessage, ex);
        }

        public static void Error(Exception ex)
        {
            // The exception's message becomes the log message, and the exception is attached so
            // its stack trace is logged.
            m_log.Error(ex.Message, ex);
        }
    }
}
