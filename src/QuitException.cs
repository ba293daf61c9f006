/*
 * Carries no data or message of its own; only its type matters.
 */
using System;

namespace CloudTaobao
{
    /// <summary>
    /// 退出程序异常
    /// </summary>
    public class QuitException : Exception
    {
        public QuitException()
        {

        }
    }
}
