// Stand-in for the Codice issue tracker library: a task of the issue tracker, by id, with its title and assignee.
namespace Codice.Client.IssueTracker
{
    public class PlasticTask
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
    }
}
