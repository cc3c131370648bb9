/*
 * Base for the xUnit test classes: xUnit makes a new instance per test, so each test builds its
 * own Host writing into Output, and the helpers feed it text commands, look up named components
 * and compare vectors.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets a fresh host scene, run without real-time pacing.</summary>
public abstract class HostTest
{
    protected readonly StringWriter Output = new StringWriter();
    protected readonly Host Host;

    protected HostTest()
    {
        Host = new Host(Output, false);
    }

    protected void Run(params string[] commands)
    {
        // Commands run one after another, each Host.Run call returning before the next begins.
        foreach (string command in commands) Host.Run(command);
    }

    protected T Find<T>(string name) where T : Component => Host.Scene.Find<T>(name);

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        // The tolerance is 1e-3 on the length of the difference, not per axis.
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// Reads a field by name through Scene.FieldOf on the target's runtime type.
    /// </summary>
    protected static object Field(object target, string name) => Scene.FieldOf(target.GetType(), name).GetValue(target);
}
