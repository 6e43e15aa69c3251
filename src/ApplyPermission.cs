/*
 * Declares a callback type that applies one permission to project settings.
 */
namespace TELLENOR
{
    public delegate void ApplyPermission(ProjectSettings settings, Permission permission);
}
