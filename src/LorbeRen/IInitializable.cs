using UnityEngine;

namespace LorbeRen
{
    /// <summary>
    /// Определяет свойства объекта, которые позволяют следить за его состоянием инициализации.
    /// </summary>
    public interface IInitializable : ILoggable
    {
        /// <summary>
        /// Определяет была ли успешно проинициализирована (разобрана база данных и т.п.) анимация.
        /// </summary>
        bool isInitialized { get; }

        /// <summary>
        /// Определяет успешно ли была проинициализирована анимация.
        /// </summary>
        bool isError { get; set; }

        /// <summary>
        /// Инициализирует.
        /// </summary>
        /// <returns>Успешность операции.</returns>
        bool Initialize();
    }
}
