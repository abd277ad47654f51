// Stand-in for the application that this setup installs: it only says that it started.
class Program
{
	static void Main()
	{
		System.Console.WriteLine("Application stand-in started");
	}
}
