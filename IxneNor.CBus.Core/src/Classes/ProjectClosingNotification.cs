/*
 * An immutable value that pairs whether the project may close with the project component that gave
 * the answer.
 */
namespace IxneNor.CBus.Core.Classes
{
    public struct ProjectClosingNotification
    {
        public ProjectClosingNotification(bool canCloseProject, ProjectComponents component)
        {
            // Both properties are get-only, so their values are fixed here.
            CanCloseProject = canCloseProject;
            Component = component;
        }

        public bool CanCloseProject { get; }
        public ProjectComponents Component { get; }
    }
}
