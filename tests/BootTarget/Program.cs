/// <summary>
/// Writes started.txt in its working directory, the file BootTests looks for.
/// </summary>
class Program
{
    static void Main()
    {
        System.IO.File.WriteAllText("started.txt", "started");
    }
}
