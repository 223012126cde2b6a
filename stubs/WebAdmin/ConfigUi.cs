// Stand-in for the server's configuration UI model: the inputs, combo boxes and groups of a user profile form, and their results.
using System.Collections.Generic;

namespace WebAdmin.WebApi.Controllers.ConfigUi
{
    public class Texts
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int NameSize { get; set; }
    }

    public class Input
    {
        public enum Type
        {
            Text,
            Password,
            YesNo
        }

        public string Name { get; set; }
        public Type InputType { get; set; }
        public Texts Texts { get; set; }
        public string Value { get; set; }
    }

    public class Combobox
    {
        public string Name { get; set; }
        public Texts Texts { get; set; }
        public List<string> Values { get; set; }
        public int SelectedIndex { get; set; }
    }

    public class Group
    {
        public Texts Texts { get; set; }
        public List<object> UIElements { get; set; }
    }

    public class InputResult
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public void SetResult(string value)
        {
            Value = value;
        }
    }

    public class ComboboxResult
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public void SetResult(string value)
        {
            Value = value;
        }
    }

    public class GroupResult
    {
        public List<object> Items { get; set; }
    }
}
