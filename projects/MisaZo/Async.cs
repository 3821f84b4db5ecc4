/*
 * Wraps an action or function in a new task, starts it, and returns the running task.
 */
using System;
using System.Threading.Tasks;

public static class Async
{
    public static Task Call(Action action)
    {
        var task = new Task(action);
        task.Start();
        return task;
    }

    public static Task<T> Call<T>(Func<T> action)
    {
        var task = new Task<T>(action);
        task.Start();
        return task;
    }
}
