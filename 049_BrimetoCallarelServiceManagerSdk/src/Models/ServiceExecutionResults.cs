/*
 * Pairs the results from the primary and runner services for one operation.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public record ServiceExecutionResults(ServiceExecutionResult PrimaryExecutionResult, ServiceExecutionResult RunnerExecutionResult);
