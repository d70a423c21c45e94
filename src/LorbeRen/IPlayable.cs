using UnityEngine;

namespace LorbeRen
{
	/// <summary>
	/// Определяет свойства проигрывателей анимаций.
	/// </summary>
	public interface IPlayable : IInitializable, IReusable
	{
		/// <summary>
		///  Определяет готова ли анимация к воспроизведению.
		/// </summary>
		bool isReady { get; }
        /// <summary>
        /// Определяет, находится ли аниматор в процессе проигрывания.
        /// </summary>
        bool isPlaying { get; }

		/// <summary>
		/// Запускает воспроизведение анимации.
		/// </summary>
        /// <returns>Успешность операции.</returns>
		bool Play();
		/// <summary>
		/// Останавливает воспроизведение анимации.
		/// </summary>
        /// <returns>Успешность операции.</returns>
		bool Stop();
	}
}
