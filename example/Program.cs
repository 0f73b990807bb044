using System;
using System.Collections.Concurrent;
using System.Threading;

// The start: builds the tutorial scene and runs it in real time, one typed command a line.
TutorialScene.Build();
var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

while (!lines.IsCompleted)
{
    if (lines.TryTake(out var line))
    {
        try
        {
            if (!Host.Run(line)) break;
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Console.WriteLine("Cannot read: " + line);
        }
    }
    Host.Frame();
}
