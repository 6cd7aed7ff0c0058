/*
 * Castle DynamicProxy interceptor that, only when the logger is at Debug level, writes the called
 * method's full name and its JSON-serialized arguments after the call has run. Synchronous calls
 * are logged right after Proceed. For methods returning Task or Task<T>, the log is written in a
 * continuation once the task finishes, whether it succeeded, faulted or was cancelled. The logger
 * is read from the static ViewModelLocator at construction, so the locator must be ready before
 * the interceptor is created.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Castle.DynamicProxy;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Services.Implementations.Loggers
{
    public class MethodLogger : IInterceptor
    {
        private readonly ILoggerService _loggerService;

        public MethodLogger()
        {
            _loggerService = ViewModelLocator.LoggerService;
        }
        public void Intercept(IInvocation invocation)
        {
            if (IsAsyncMethod(invocation.Method))
            {
                InterceptAsync(invocation);
                return;
            }
            InterceptSync(invocation);
        }

        #region Public
        /// <summary>
        /// Only Task and Task&lt;T&gt; count as async; void and every other return type take the
        /// synchronous path.
        /// </summary>
        public static bool IsAsyncMethod(MethodInfo method)
        {
            return method.ReturnType == typeof(Task)
                || (method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>));
        }
        #endregion

        #region Private
        private void InterceptSync(IInvocation invocation)
        {
            invocation.Proceed();
            LogInformations(invocation);
        }

        private void InterceptAsync(IInvocation invocation)
        {
            // Proceed must run first so ReturnValue holds the task. The caller still receives that
            // original task, and the "Calling" line is written only after it completes.
            invocation.Proceed();
            ((Task)invocation.ReturnValue).ContinueWith(task => { LogInformations(invocation); });
        }

        private void LogInformations(IInvocation invocation)
        {
            // Nothing is logged below Debug, and calls named SaveSession are always skipped.
            if (_loggerService.LogLevel != LogLevel.Debug ||
                invocation.Method.Name == "SaveSession")
            {
                return;
            }

            try
            {
                var methodName = string.Format("{0}.{1}", invocation.Method.DeclaringType, invocation.Method.Name);
                var methodArguments = "";
                // Each argument is serialized on its own, and one that fails adds an empty entry,
                // so positions stay aligned. For example, arguments 5 and "a" give 5,"a", with a
                // trailing comma.
                foreach (var arg in invocation.Arguments)
                {
                    var serializedArg = "";
                    try
                    {
                        serializedArg = JsonConvert.SerializeObject(arg);
                    }
                    catch (Exception)
                    {
                        //Something badly or can't serialize
                    }
                    finally
                    {
                        methodArguments += serializedArg + ",";
                    }
                }
                
                _loggerService.Log("Calling " + methodName, LogLevel.Debug);

                // Empty only when the method has no arguments, because each argument adds at least
                // a comma.
                if (!string.IsNullOrEmpty(methodArguments))
                {
                    _loggerService.Log("With arguments " + methodArguments, LogLevel.Debug);
                }

            }
            catch (Exception e)
            {
                // Errors while logging are logged and swallowed, so they never change the
                // intercepted call's result.
                _loggerService.Log(e, LogLevel.Error);
            }
        }
        #endregion
    }
}
