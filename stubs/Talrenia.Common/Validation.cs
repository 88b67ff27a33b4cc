/*
 * Stand-in for the maker's Talrenia.Common package (not served): collects model errors by key,
 * and the exception thrown when a model cannot be saved.
 */
namespace Talrenia.Common.Validation;

public class ModelStateTracker
{
    public Dictionary<string, List<string>> Errors { get; } = new();

    public bool IsValid => Errors.Count == 0;

    public void AddModelError(string key, string message)
    {
        if (!Errors.TryGetValue(key, out var messages))
            Errors[key] = messages = new List<string>();
        messages.Add(message);
    }
}

public class ModelValidationException : Exception
{
    public string Key { get; }

    public ModelValidationException(string key, string message) : base(message) => Key = key;
}
