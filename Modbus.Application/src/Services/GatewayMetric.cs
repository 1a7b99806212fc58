/*
 * Names gateway operations, including completion, diagnostics, text changes and control
 * registration.
 */
namespace Modbus.Application.Services
{
    internal enum GatewayMetric
    {
        PullDiagnostic,
        GetCompletion,
        RegisterControl,
        TextChanged,
        UnregisterControl,
        UpdateControl,
    }
}
