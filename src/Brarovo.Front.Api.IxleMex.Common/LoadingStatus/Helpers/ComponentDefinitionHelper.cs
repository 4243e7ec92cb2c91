/*
 * Extension methods that set a status-check component's state to one of five statuses, with
 * messages. Each shorthand goes through SetValue. SetValue writes the status and messages into the
 * current State object and calls ChangeState only when something differs. Repeating an identical
 * report therefore does not call ChangeState again.
 */
using LoadingStatus.Checker;
using LoadingStatus.Helpers.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;

namespace Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers
{
    /// <summary>
    /// Статический класс помощника для компонента проверки статуса.
    /// </summary>
    public static class ComponentDefinitionHelper
    {
        /// <summary>
        /// A call with no messages passes an empty array, not null, to SetValue.
        /// </summary>
        public static void Success(this IComponentDefinition<IComponentDefinitionState> cd, params string[] messages) => SetValue(cd, Status.Success, messages);
        public static void Error(this IComponentDefinition<IComponentDefinitionState> cd, params string[] messages) => SetValue(cd, Status.Error, messages);
        public static void Warning(this IComponentDefinition<IComponentDefinitionState> cd, params string[] messages) => SetValue(cd, Status.Warning, messages);
        public static void Waiting(this IComponentDefinition<IComponentDefinitionState> cd, params string[] messages) => SetValue(cd, Status.Waiting, messages);
        public static void Canceled(this IComponentDefinition<IComponentDefinitionState> cd, params string[] messages) => SetValue(cd, Status.Canceled, messages);

        /// <summary>
        /// Метод заполнения компонента проверки на выполнение задачи, статус и описание выполнения.
        /// </summary>
        /// <param name="cd">Компонент для заполнения информации</param>
        /// <param name="status">Статус выполнения проверки</param>
        /// <param name="messages">Список информации о выполнении</param>
        private static void SetValue(this IComponentDefinition<IComponentDefinitionState> cd, Status status, params string[] messages)
        {
            // The current State object is edited and handed back through ChangeState rather than
            // replaced with a new one.
            var stateCd = cd.State;
            var isChanged = stateCd.Status != status;
            if (!isChanged)
            {
                // A stored null against a non-empty array counts as a change, but a stored null
                // against an empty array does not; a stored array against an explicit null does.
                isChanged = (stateCd.Messages == null && (messages != null && messages.Length > 0)) || (stateCd.Messages != null && messages == null);
                if (!isChanged && stateCd.Messages != null && messages != null)
                {
                    isChanged = stateCd.Messages.Length != messages.Length;
                    if (!isChanged)
                    {
                        // Equal lengths are compared in order by string equality; e.g. ["a","b"]
                        // against ["a","c"] differs at index 1.
                        for (var i = 0; i < messages.Length; i++)
                        {
                            if (stateCd.Messages[i] != messages[i])
                            {
                                isChanged = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (isChanged)
            {
                stateCd.Status = status;
                // The incoming array itself is stored, so later edits to it by the caller show in
                // the state.
                stateCd.Messages = messages;
                cd.ChangeState(stateCd);
            }
        }
    }
}
