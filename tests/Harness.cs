/*
 * Finds every type whose name ends in Tests and calls each of its public static methods with no
 * arguments. A method passes unless it throws, and the totals are printed at the end. Main returns
 * 1 when any test failed. Tests signal failure through Equal, which throws with a message naming
 * the check.
 */
using System;
using System.Reflection;

/// <summary>Runs every public static method of the *Tests classes and prints "N passed, N failed".</summary>
public static class Harness
{
    [STAThread]
    public static int Main()
    {
        int passed = 0, failed = 0;
        foreach (Type type in typeof(Harness).Assembly.GetTypes())
        {
            if (!type.Name.EndsWith("Tests"))
                continue;
            // Public and DeclaredOnly keep private helpers and inherited object methods out; the
            // tests run in whatever order reflection returns them.
            foreach (MethodInfo test in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                try
                {
                    test.Invoke(null, null);
                    passed++;
                    Console.WriteLine("ok   " + type.Name + "." + test.Name);
                }
                catch (TargetInvocationException e)
                {
                    failed++;
                    // Invoke wraps whatever the test threw, so the inner exception carries Equal's
                    // message.
                    Console.WriteLine("FAIL " + type.Name + "." + test.Name + ": " + e.InnerException.Message);
                }
            }
        }
        Console.WriteLine(passed + " passed, " + failed + " failed");
        return failed == 0 ? 0 : 1;
    }

    public static void Equal(object expected, object actual, string what)
    {
        // The static object.Equals compares boxed values, so Equal(0, exitCode) passes for an int
        // 0 and two nulls count as equal.
        if (!Equals(expected, actual))
            throw new Exception(what + ": expected <" + expected + "> but was <" + actual + ">");
    }
}
