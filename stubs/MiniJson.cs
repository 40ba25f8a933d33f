// Stands in for MiniJSON's Json class: serializing is handed to System.Text.Json.
using System.Text.Json;

public static class Json
{
    public static string Serialize(object obj)
    {
        return JsonSerializer.Serialize(obj);
    }
}
