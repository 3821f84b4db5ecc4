/*
 * A plain holder pairing a folder path with a command and its arguments.
 */
namespace MisaZo.Types
{
    public class FolderPathScmCommandMapping
    {
        public string FolderPath { get; set; }
        public string ScmCommand { get; set; }
        public string ScmArguments { get; set; }
    }
}
