// The start: builds the scene named on the command line and runs one frame for each line typed on stdin.
using System;
using System.Globalization;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Scene scene = args.Length == 1 ? Scene.Load(args[0]) : null;
if (scene == null)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- vcursor|bcursor|world|plane");
    return 2;
}
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine(scene.Frame(line));
}
return 0;
