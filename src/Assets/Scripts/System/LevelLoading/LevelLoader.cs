/*
 * Starts asynchronous loads of the "Menu" and "Battle" scenes and records which kind was last
 * requested. It clears the object pool on each request and re-raises Unity's sceneLoaded
 * notification as LevelChanged.
 */
using System;
using LorbeRen;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.System.LevelLoading
{
	public class LevelLoader
	{
		enum SceneType
		{
			Splash,
			Main,
			Battle
		}

		public event EventHandler<LevelLoadedEventArgs> LevelChanged;

		/// <summary>
		/// Holds Splash, the first enum member, until a load is requested.
		/// </summary>
		private SceneType current;

		public LevelLoader()
		{
			SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
		}

		public string GetCurrentSceneName()
		{
			return SceneManager.GetActiveScene().name;
		}

		public void LoadSceneMenu()
		{
			current = SceneType.Main;
			SceneManager.LoadSceneAsync("Menu");
			// Runs right after the load starts, before the new scene has finished loading.
			AAObjectPool.ClearPool();
		}

		public void LoadSceneBattle()
		{
			current = SceneType.Battle;
			SceneManager.LoadSceneAsync("Battle");
			AAObjectPool.ClearPool();
		}

		/// <summary>
		/// Reflects the last requested scene, not the loaded one. It is true as soon as
		/// LoadSceneMenu is called.
		/// </summary>
		public bool IsMenuSceneCurrent()
		{
			return current == SceneType.Main;
		}

		private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			OnLevelChanged(scene.name);
		}

		private void OnLevelChanged(string levelName)
		{
			EventHandler<LevelLoadedEventArgs> handler = LevelChanged;
			if (handler != null)
			{
				handler(this, new LevelLoadedEventArgs(levelName));
			}
		}
	}
}
