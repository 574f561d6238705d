using System.Collections.Generic;

/// <summary>
/// The body of a /rest/levels/filters/ call:
/// {"page":1,"size":18,"filters":{"status":"PUBLISHED","createdAt":{"$lte":"..."}},"sort":{"createdAt":-1}}
/// A filter value is a string, or a JSON object of operators when it starts with {"$.
/// Sort is 1 for ascending, -1 for descending; the last SetSort call wins.
/// </summary>
public class JSON_CallParam {
    public int page;
    public int size;

    private List<string> filterFields = new List<string>();
    private List<string> filterValues = new List<string>();
    private string sortField;
    private int sortOrder;

    public JSON_CallParam(int page, int size) {
        this.page = page;
        this.size = size;
    }

    public void AddFilter(string field, string value) {
        filterFields.Add(field);
        filterValues.Add(value);
    }

    public void SetSortAscending(string field) {
        sortField = field;
        sortOrder = 1;
    }

    public void SetSortDescending(string field) {
        sortField = field;
        sortOrder = -1;
    }

    public string ToJson() {
        string json = "{\"page\":" + page + ",\"size\":" + size + ",\"filters\":{";
        for (int i = 0; i < filterFields.Count; i++) {
            string value = filterValues[i];
            json += (i > 0 ? "," : string.Empty) + Quote(filterFields[i]) + ":" + (value.StartsWith("{\"$") ? value : Quote(value));
        }
        json += "}";
        if (sortField != null)
            json += ",\"sort\":{" + Quote(sortField) + ":" + sortOrder + "}";
        json += "}";
        return json;
    }

    // The callers send the text as ASCII, so every other character goes as \uXXXX.
    private static string Quote(string str) {
        string quoted = "\"";
        foreach (char c in str) {
            if (c == '"' || c == '\\')
                quoted += "\\" + c;
            else if (c < ' ' || c > '~')
                quoted += "\\u" + ((int)c).ToString("x4");
            else
                quoted += c;
        }
        return quoted + "\"";
    }
}
