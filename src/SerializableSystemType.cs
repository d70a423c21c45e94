using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


	/// <summary>
	/// Serializable system type.
	/// </summary>
	[Serializable]
	public class SerializableSystemType : IComparer<SerializableSystemType> {
		/// <summary>
		/// The name of the type.
		/// </summary>
		[SerializeField]
		private string m_Name;

		/// <summary>
		/// The assembly qualified name.
		/// </summary>
		[SerializeField]
		private string m_AssemblyQualifiedName;
		
		/// <summary>
		/// The name of the assembly.
		/// </summary>
		[SerializeField]
		private string m_AssemblyName;

		/// <summary>
		/// Type of this class.
		/// </summary>
		private Type m_SystemType;
		
		/// <summary>
		/// The names are stored as well as the Type because Unity serializes only the string
		/// fields, and the Type is rebuilt from them after loading. A null argument throws here.
		/// </summary>
		public SerializableSystemType (Type _SystemType)
		{
			m_SystemType = _SystemType;
			m_Name = _SystemType.Name;
			m_AssemblyQualifiedName = _SystemType.AssemblyQualifiedName;
			m_AssemblyName = _SystemType.Assembly.FullName;
		}
		
		public string Name
		{
			get {
				return m_Name;
			}
		}
		
		public string AssemblyQualifiedName
		{
			get {
				return m_AssemblyQualifiedName;
			}
		}
		
		public string AssemblyName
		{
			get {
				return m_AssemblyName;
			}
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type of the system.</value>
		public Type SystemType
		{
			get {
				// m_SystemType is not serialized, so it is null after loading and is resolved on
				// first access. If that fails it stays null, and every later access tries again.
				if (m_SystemType == null)
					GetSystemType();
				
				return m_SystemType;
			}
		}
		
		/// <summary>
		/// Get the type from the Qualified name.
		/// </summary>
		private void GetSystemType()
		{
			// Type.GetType returns null when the assembly-qualified name no longer resolves, for
			// example after the type is renamed or moved.
			m_SystemType = Type.GetType(m_AssemblyQualifiedName);
		}
		
		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="object"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			SerializableSystemType objType = obj as SerializableSystemType;
			// The object cast compares references directly instead of going through the overloaded
			// == operator.
			if ((object) objType == null) {
				return false;
			}
			
			// This binds to the typed overload, so equality follows the resolved Type, not the
			// stored names.
			return Equals(objType);
		}
		
		/// <summary>
		/// Serves as a hash function for a particular type. <see cref="GetHashCode"/> is suitable for use in hashing
		/// algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>A hash code for the current <see cref="object"/>.</returns>
		public override int GetHashCode()
		{
			// The hash comes from the resolved Type so that it agrees with Equals.
			return SystemType.GetHashCode();
		}
		
		/// <summary>
		/// Determines whether the specified <see cref="SerializableSystemType"/> is equal to the current
		/// <see cref="object"/>.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="SerializableSystemType"/> is equal to the current
		/// <see cref="object"/>; otherwise, <c>false</c>.</returns>
		/// <param name="_Object">The <see cref="SerializableSystemType"/> to compare with the current <see cref="object"/>.</param>
		public bool Equals(SerializableSystemType _Object)
		{
			return _Object.SystemType.Equals(this.SystemType);
		}
		
		/// <summary>
		/// Determines if two instances of serializable system types are equal.
		/// </summary>
		/// <returns><c>true</c>, if they are equal, <c>false</c> otherwise.</returns>
		/// <param name="a">The first instance</param>
		/// <param name="b">The second instance</param>
		public static bool operator ==(SerializableSystemType a, SerializableSystemType b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b)) {
				return true;
			}
			
			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null)) {
				return false;
			}
			
			// Both are non-null here, so the comparison runs on the resolved Types.
			return a.Equals(b);
		}
		
		/// <summary>
		/// Determines if two instances of serializable system types are not equal.
		/// </summary>
		/// <returns><c>true</c>, if not equal <c>false</c> otherwise.</returns>
		/// <param name="a">The first instance</param>
		/// <param name="b">The second instance</param>
		public static bool operator !=(SerializableSystemType a, SerializableSystemType b)
		{
			return !(a == b);
		}
		
		
		/// <summary>
		/// Compares two serializable system type and return int indicates the sequence.
		/// </summary>
		/// <param name="a">The first serializable system type</param>
		/// <param name="b">The second serializable system type</param>
		public int Compare(SerializableSystemType a, SerializableSystemType b)
		{
			// Orders by the short type name only, so types with the same name in different
			// namespaces compare as 0.
			if (a.SystemType.Name.CompareTo(b.SystemType.Name) != 0) {
				return (a.SystemType.Name.CompareTo(b.SystemType.Name));
			}
			
			return 0;
		}
	}

/// <summary>
/// Serializable system type comparer.
/// </summary>
public class SerializableSystemTypeComparer : IComparer<SerializableSystemType>
{
	public SerializableSystemTypeComparer()
	{}
	
	/// <summary>
	/// Compares two serializable system type and return int indicates the sequence.
	/// </summary>
	/// <param name="a">The first serializable system type</param>
	/// <param name="b">The second serializable system type</param>
	public int Compare(SerializableSystemType a, SerializableSystemType b)
	{
		if (a.SystemType.Name.CompareTo(b.SystemType.Name) != 0)
		{
			return (a.SystemType.Name.CompareTo(b.SystemType.Name));
		}
		
		return 0;
	}
}
