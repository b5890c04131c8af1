namespace Autodesk.Das.Shared.Swagger;

/// <summary>
/// Marks a member that is internal to the service and left out of the public API description.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
public class SwaggerInternalAttribute : Attribute
{
}
