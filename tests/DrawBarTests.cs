public static class DrawBarTests
{
}
