/*
 * Contract for reporting pass/fail test results and exposing a WPF Dispatcher.
 */
using System.Windows.Threading;

public interface IUnitTestBase
{
    void RegisterTestResult(string obj, bool TestOk, string description);
    Dispatcher Dispatcher { get;}
}
