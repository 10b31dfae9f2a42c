namespace TaltaTra.Logic.Service
{
    using System;

    /// <summary>
    /// API caller done.
    /// </summary>
    internal interface IApiCallerDone
    {
        /// <summary>
        /// Tasks the done.
        /// </summary>
        /// <param name="callerWaiting">Task kind.</param>
        /// <param name="result">Result.</param>
        /// <param name="raisedException">Raised exception, if needed.</param>
        void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException);

        /// <summary>
        /// Result is invalid.
        /// </summary>
        /// <param name="callerWaiting">Task kind.</param>
        /// <param name="result">Result.</param>
        void CallInvalidResult(CallerWaiting callerWaiting, object result);

        /// <summary>
        /// Result is correct.
        /// </summary>
        /// <param name="callerWaiting">Task kind.</param>
        /// <param name="result">Result.</param>
        void CallResultOk(CallerWaiting callerWaiting, object result);

        /// <summary>
        /// Used to display a webpage if something goes wrong.
        /// </summary>
        /// <param name="callerWaiting">Task kind.</param>
        /// <returns>URL.</returns>
        Uri AlternativeWebpage(CallerWaiting callerWaiting);
    }
}
