// The Unity player stand-in: the start program.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
