/*
 * Exception whose Message always returns fixed text identical to the public msg field; AdTool
 * throws it when no network is available.
 */
using System;
using System.Windows;

namespace CloudTaobao
{
    /// <summary>
    /// 网络异常
    /// </summary>
    public class NetException : Exception
    {
        public string msg = "当前网络不可用，请稍后再试";
        public NetException()
        { 
            
        }
        public override string Message
        {
            get
            {
                return "当前网络不可用，请稍后再试";
                    
            }
        }   
    }
}
