/*
 * Exception with no constructor arguments whose Message always returns the same fixed text,
 * overriding whatever the base class would supply.
 */
using System;
using System.Windows;

namespace CloudTaobao
{
    /// <summary>
    /// 失效期没有找到TopSession异常
    /// </summary>
    public class InValidSessionException:Exception
    {
        public InValidSessionException()
        {
 
        }
        public override string Message
        {
            get
            {
                return "Invalid session:Session not exist";
            }
        }
    }
}
