/*
 * Defines a logging contract with five message methods; the Error and Wtf methods also have
 * overloads that accept an exception with the message.
 */
using System;

namespace Elsavan.Utility.SystemLog
{
    public interface ISystemLog
    {
        void Error(string msg);
        void Error(string msg, Exception ex);

        void Debug(string msg);
        void Info(string msg);
        void Warn(string msg);

        void Wtf(string msg);
        void Wtf(string msg, Exception ex);
    }
}
