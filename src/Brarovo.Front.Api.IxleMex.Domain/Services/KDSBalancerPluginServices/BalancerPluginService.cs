/*
 * Forwards kitchen-order bumps and terminal-status queries to the balancer plugin through
 * PluginContext.Operations.CallExternalOperation, addressed by the balancer module id and the
 * operation names "Bump" and "GetTerminalStatus". Requests and replies travel as strings built and
 * parsed by SerializeHelper. SetTerminal has to succeed before any external call, because
 * CallExternalOperation passes the cached terminal to the host and logs its name. Bump first
 * checks that the order carries routing data from the balancer and only then sends the order id
 * and own terminal code.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Services.KDSBalancerPluginServices
{
    using System;
    using Brarovo.Front.Api.Data.Kitchen;
    using Brarovo.Front.Api.Data.Organization;
    using Brarovo.Front.Api.IxleMex.Domain.Contracts;
    using Brarovo.Front.Api.IxleMex.Domain.Helpers;
    using Brarovo.Front.Api.IxleMex.Domain.Models;

    /// <inheritdoc />
    public class BalancerPluginService : IBalancerPluginService
    {
        /// <summary>
        /// код выполняемого терминала
        /// </summary>
        private readonly string terminalCode;

        /// <summary>
        /// код модуля балансировщика KDS
        /// </summary>
        private readonly int balancerModuleId;

        /// <summary>
        /// выполняемый терминал
        /// </summary>
        private ITerminal terminal;

        /// <summary>
        /// Сервис для plugin-общения с кастомным плагином, расположенным на терминале с массиовым приготовлением
        /// </summary>
        /// <param name="balancerModuleId">код модуля балансировщика KDS</param>
        /// <param name="terminalCode">код выполняемого терминала</param>
        public BalancerPluginService(int balancerModuleId, string terminalCode)
        {
            this.balancerModuleId = balancerModuleId;
            this.terminalCode = terminalCode;
        }

        /// <inheritdoc />
        public Response Bump(IKitchenOrder order)
        {
            // SetTerminal returns true or throws on its own, so a missing terminal normally
            // surfaces as its exception.
            if (!this.SetTerminal())
            {
                throw new Exception("IIKO terminal not found");
            }

            PluginContext.Log.Info($"Start bump order {order.Id} {this.terminalCode}");

            var externalData = PluginContext.Operations.TryGetKitchenOrderExternalDataByKey(
                    order,
                    "Brarovo.Front.Api.KDSBalancePlugin.Data");

            PluginContext.Log.Info($"Start get routePluginAdapter:GetKitchenOrderData for order {order.Id}: {externalData}");

            // The parsed routing data is used only as a presence check; BumpFull sends just the
            // order id and this terminal's code.
            var data = SerializeHelper.Deserialize<KitchenOrderData>(externalData);

            // This logs whether the raw external string was null, not whether parsing produced an
            // object.
            PluginContext.Log.Info($"data is {externalData == null}");
            if (data == null)
            {
                return new Response()
                {
                    error = true,
                    message = $"Bump Для заказа {order.Number} не удалось получить информацию из роутинга"
                };
            }

            return this.BumpFull(order, this.terminalCode);
        }

        /// <inheritdoc />
        public ResponseForTerminal GetTerminalStatus()
        {
            try
            {
                if (!this.SetTerminal())
                {
                    throw new Exception("IIKO terminal not found");
                }

                var statusRequest = new RequestForTerminal
                {
                    code = this.terminalCode
                };

                // A null result means the balancer replied with a blank string or a reply that did
                // not parse; both end in the exception below.
                var statusResult = this.CallExternalOperation<ResponseForTerminal>("GetTerminalStatus", SerializeHelper.Serialize(statusRequest));

                if (statusResult != null)
                {
                    return statusResult;
                }

                PluginContext.Log.Error("CallExternalOperation Unsuccessful");

                throw new Exception("Status terminal not found");
            }
            catch (Exception error)
            {
                PluginContext.Log.Error("Erorr: " + error.Message);
                // Rethrowing keeps the original stack trace after logging, so callers see the same
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Отправить заказ целиком на балансировщик
        /// </summary>
        /// <param name="order">заказа роутинга и партиционирования</param>
        /// <param name="terminalCode">собственный код терминале</param>
        /// <returns>ответ балансировщика</returns>
        private Response BumpFull(IKitchenOrder order, string terminalCode)
        {
            PluginContext.Log.Info($"Start full bump for order \"{order.Id}\" terminal code = \"{terminalCode}\"");

            var request = new Request
            {
                orderId = order.Id,
                terminal = terminalCode
            };

            return this.CallExternalOperation<Response>("Bump", SerializeHelper.Serialize(request));
        }

        /// <summary>
        /// Returns null for a blank reply. Call failures are handled by the name of T: Response
        /// gets an error object, ResponseForTerminal rethrows, and any other type is logged and
        /// yields null.
        /// </summary>
        public T CallExternalOperation<T>(string operationName, string request) where T : class
        {
            PluginContext.Log.Info($"send request = {request} with operationName = {operationName}");
            try
            {
                var result = PluginContext.Operations.CallExternalOperation<string, string>(
                    this.balancerModuleId,
                    "Brarovo.Front.Api.KDSBalancerPlugin",
                    operationName,
                    request,
                    this.terminal);

                if (string.IsNullOrWhiteSpace(result))
                {
                    return default(T);
                }

                PluginContext.Log.Info($"result external operation: {result} {terminal.Name} {balancerModuleId}");
                var response = SerializeHelper.Deserialize<T>(result);

                if (response != null)
                {
                    // ResponseForTerminal derives from Response, so its message is prefixed too
                    // when its error flag is set.
                    if (response is Response res && res.error)
                    {
                        res.message = "CallExternalOperation exception: " + res.message;
                    }
                }
                
                return response;
            }
            catch (Exception error)
            {
                // Matching is by short type name, not by inheritance. A ResponseForTerminal
                // failure therefore skips this branch and is rethrown by the next one, even though
                // it is a Response.
                if (typeof(T).Name == "Response")
                {
                    return new Response { error = true, message = error.Message } as T;
                }
                else if (typeof(T).Name == "ResponseForTerminal")
                {
                    throw;
                }

                PluginContext.Log.Error(error.ToString());
                
            }

            // Reached only after a caught exception for a T that is neither Response nor
            // ResponseForTerminal.
            PluginContext.Log.Error("CallExternalOperation Unsuccessful");
            return default(T);
        }

        public bool SetTerminal()
        {
            // Once a terminal is cached it is reused for the lifetime of the service and never
            // looked up again.
            if (this.terminal != null)
            {
                return true;
            }

            // If the host has no terminal group, the null-conditional leaves the field null and
            // the check below throws.
            this.terminal = PluginContext.Operations.GetHostTerminalsGroup()?.MainTerminal;

            if (this.terminal != null && !string.IsNullOrWhiteSpace(this.terminal.Name))
            {
                PluginContext.Log.Info("Get terminal = " + this.terminal.Name);

                return true;
            }
            else
            {
                throw new Exception("IIKO terminal not found");
            }
        }
    }
}
