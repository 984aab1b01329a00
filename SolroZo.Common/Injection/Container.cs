using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace SolroZo.Injection
{
	/// <summary>
	/// A small dependency container. Each registration gives one instance, created by the first
	/// Resolve through the public constructor with the most parameters, each parameter resolved in
	/// turn. A later registration of the same type replaces the earlier one.
	/// </summary>
	public class Container : IDisposable
	{
		private sealed class Registration
		{
			public Type ImplementationType;
			public object Instance;
		}

		private readonly object _sync = new object();
		private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
		private readonly List<IDisposable> _createdDisposables = new List<IDisposable>();
		private readonly HashSet<Type> _typesUnderConstruction = new HashSet<Type>();
		private bool _disposed;

		public void RegisterType<TFrom, TTo>() where TTo : TFrom
		{
			Type implementationType = typeof(TTo);
			if (implementationType.IsAbstract || implementationType.IsInterface)
			{
				throw new ArgumentException(string.Format("{0} cannot be registered for {1}: it cannot be constructed.", implementationType.FullName, typeof(TFrom).FullName));
			}

			lock (_sync)
			{
				ThrowIfDisposed();
				_registrations[typeof(TFrom)] = new Registration { ImplementationType = implementationType };
			}
		}

		/// <summary>
		/// The container hands out <paramref name="instance"/> and never disposes it.
		/// </summary>
		public void RegisterInstance<T>(T instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			lock (_sync)
			{
				ThrowIfDisposed();
				_registrations[typeof(T)] = new Registration { Instance = instance };
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when <typeparamref name="T"/> or one of the types its
		/// constructor needs is not registered.
		/// </summary>
		public T Resolve<T>()
		{
			lock (_sync)
			{
				ThrowIfDisposed();
				return (T)Resolve(typeof(T), null);
			}
		}

		/// <summary>
		/// Disposes the instances the container created (in reverse order of creation), not the
		/// registered instances.
		/// </summary>
		public void Dispose()
		{
			List<IDisposable> created;
			lock (_sync)
			{
				if (_disposed)
				{
					return;
				}
				_disposed = true;
				created = new List<IDisposable>(_createdDisposables);
				created.Reverse();
				_createdDisposables.Clear();
				_registrations.Clear();
			}

			List<Exception> failures = new List<Exception>();
			foreach (IDisposable disposable in created)
			{
				try
				{
					disposable.Dispose();
				}
				catch (Exception ex)
				{
					failures.Add(ex);
				}
			}

			if (failures.Count > 0)
			{
				throw new AggregateException("Disposing the container's instances failed.", failures);
			}
		}

		private object Resolve(Type type, Type requiredBy)
		{
			Registration registration;
			if (!_registrations.TryGetValue(type, out registration))
			{
				throw new InvalidOperationException(requiredBy == null
					? string.Format("No registration for {0}.", type.FullName)
					: string.Format("No registration for {0}, needed by {1}.", type.FullName, requiredBy.FullName));
			}

			if (registration.Instance == null)
			{
				object instance = Create(registration.ImplementationType);
				registration.Instance = instance;
				IDisposable disposable = instance as IDisposable;
				if (disposable != null)
				{
					_createdDisposables.Add(disposable);
				}
			}

			return registration.Instance;
		}

		private object Create(Type implementationType)
		{
			ConstructorInfo constructor = implementationType.GetConstructors()
				.OrderByDescending(c => c.GetParameters().Length)
				.FirstOrDefault();
			if (constructor == null)
			{
				throw new InvalidOperationException(string.Format("{0} has no public constructor.", implementationType.FullName));
			}

			if (!_typesUnderConstruction.Add(implementationType))
			{
				throw new InvalidOperationException(string.Format("{0} depends on itself through its constructor parameters.", implementationType.FullName));
			}

			try
			{
				object[] arguments = constructor.GetParameters()
					.Select(p => Resolve(p.ParameterType, implementationType))
					.ToArray();
				return constructor.Invoke(arguments);
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				// The constructor's own exception reaches the caller, not the reflection wrapper.
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
			finally
			{
				_typesUnderConstruction.Remove(implementationType);
			}
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(nameof(Container));
			}
		}
	}
}
