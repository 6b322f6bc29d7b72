using System;
using System.Collections.Generic;

namespace FileOrganizer
{
	/// <summary>
	/// Container class for the ViewModels.
	/// Use this class also to get informed about changed in the viewmodels
	/// </summary>
    public static class VMContainer
    {
		/// <summary>
		/// Adds an viewmodel to the container
		/// </summary>
		/// <typeparam name="T">Type of the vm</typeparam>
		/// <param name="instance">Current vm instance</param>
		public static void Add<T>(T instance)
        {
            // The key is the type's full name, so Add throws if an instance of the same T is
            // already stored. Call Remove first.
            var t = typeof(T).ToString();

            _viewModels.Add(t, instance);

			// Only listeners already registered for this key are told; later registrations get no
			// call for this instance.
			if (_notificationReceiver.ContainsKey(t))
			{
				foreach (var receiver in _notificationReceiver[t])
				{
					receiver.Invoke(ViewModelEventEnum.Added, instance);
				}
			}
		}

		/// <summary>
		/// Adds an viewmodel to the container
		/// </summary>
		/// <param name="viewModelInstance">Current vm instance</param>
		public static void Add(ViewModel.ViewModels.Rules.RuleViewModel viewModelInstance)
		{
			// Each rule instance is keyed by its hash code. These keys share the dictionary with
			// type-name keys, and an equal hash code makes Add throw.
			var key = viewModelInstance.GetHashCode().ToString();

			_viewModels.Add(key, viewModelInstance);

			if (_notificationReceiver.ContainsKey(key))
			{
				foreach (var receiver in _notificationReceiver[key])
				{
					receiver.Invoke(ViewModelEventEnum.Added, viewModelInstance);
				}
			}
		}

		/// <summary>
		/// Gets a instance of a viewmodel from the container
		/// </summary>
		/// <typeparam name="T">Type of the vm</typeparam>
		/// <returns>Returns the instance of the vm if available, null if not</returns>
		public static T Get<T>() where T: class
        {
            if (!_viewModels.ContainsKey(typeof(T).ToString()))
            {
                return null;
            }

            return (T)_viewModels[typeof(T).ToString()];
        }

		/// <summary>
		/// Gets a instance of a viewmodel from the container
		/// </summary>
		/// <param name="viewModelClassName">Type of requested viewmodel</param>
		/// <returns>Returns the instance of the vm if available, null if not</returns>
		public static object Get(string viewModelClassName)
		{
			foreach (var key in _viewModels.Keys)
			{
				// Suffix match against every key, returning the first in enumeration order. A
				// short name can match any type name ending with it.
				if (key.EndsWith(viewModelClassName))
				{
					return _viewModels[key];
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a instance of a viewmodel from the container
		/// </summary>
		/// <param name="viewModelHashCode">Hashcode of the requested viewmodel instance</param>
		/// <returns>Returns the instance of the vm if available, null if not</returns>
		public static object Get(int viewModelHashCode)
		{
			var key = viewModelHashCode.ToString();

			if (!_viewModels.ContainsKey(key))
			{
				return null;
			}

			return _viewModels[key];
		}

		/// <summary>
		/// Clears the container
		/// </summary>
		public static void Clear()
        {
            _viewModels.Clear();
			// Listeners are dropped too and must register again.
			_notificationReceiver.Clear();
        }

		/// <summary>
		/// Removes a single first level viewmodel from the container
		/// </summary>
		/// <typeparam name="T">Type of the vm to remove</typeparam>
        public static void Remove<T>()
        {
            // Listeners are not notified and keep their registrations.
            _viewModels.Remove(typeof(T).ToString());
        }

		/// <summary>
		/// Removes a single first level viewmodel from the container
		/// </summary>
		/// <param name="viewModelObjectHashcode">Hashcode of the vm instance to remove</param>
		public static void Remove(int viewModelObjectHashcode)
		{
			_viewModels.Remove(viewModelObjectHashcode.ToString());
		}

		/// <summary>
		/// You get informe about the changes in the viewmodel
		/// </summary>
		/// <typeparam name="T">Viewmodel type</typeparam>
		/// <param name="callback">Action with informations about the changes</param>
		public static void RegisterForChanges<T>(Action<ViewModelEventEnum, object> callback)
		{
			var token = typeof(T).ToString();

			SetCallback(callback, token);
		}

		/// <summary>
		/// You get informe about the changes in the viewmodel
		/// </summary>
		/// <param name="viewModelHashcode">Hashcode of the viewmodelinstance</param>
		/// <param name="callback">Action with informations about the changes</param>
		public static void RegisterForChanges(int viewModelHashcode, Action<ViewModelEventEnum, object> callback)
		{
			var token = viewModelHashcode.ToString();

			SetCallback(callback, token);
		}

		private static void SetCallback(Action<ViewModelEventEnum, object> callback, string token)
		{
			if (!_notificationReceiver.ContainsKey(token))
			{
				var list = new List<Action<ViewModelEventEnum, object>>();
				list.Add(callback);
				_notificationReceiver.Add(token, list);
			}
			else
			{
				var existing = false;
				foreach (var item in _notificationReceiver[token])
				{
					// Callbacks count as duplicates when their declaring type, method name and
					// target match. A handler from a second instance of the same class is kept.
					if (item.Method.DeclaringType.FullName + "." + item.Method.Name == callback.Method.DeclaringType.FullName + "." + callback.Method.Name && item.Target == callback.Target)
					{
						existing = true;
					}
				}

				if (!existing)
				{
					_notificationReceiver[token].Add(callback);
				}
			}
		}

		private static Dictionary<string, object> _viewModels = new Dictionary<string, object>();
		private static Dictionary<string, List<Action<ViewModelEventEnum, object>>> _notificationReceiver = new Dictionary<string, List<Action<ViewModelEventEnum, object>>>();
	}
}
