/*
 * A generic collection that keeps its items in a List in insertion order and refuses duplicates on
 * Add by throwing instead of ignoring them. Membership is found by List.Contains with the type's
 * default equality, so each lookup is a linear scan. Union, Intersect and Difference each build a
 * new set and leave both inputs unchanged. The private list of another set is read directly inside
 * these methods. Difference is computed from Union and Intersect.
 */
namespace VeltaDex.Global
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	#region SetItemAlreadyExistsException class
	/// <summary>
	/// Thrown by Set&lt;T&gt;.Add when the item is already in the set.
	/// </summary>
	public sealed class SetItemAlreadyExistsException : ApplicationException
	{
		public SetItemAlreadyExistsException()
		{
		}

		public SetItemAlreadyExistsException(string message) : base(message)
		{
		}

		public SetItemAlreadyExistsException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public SetItemAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
	#endregion

	/// <summary>
	/// Set Class
	/// </summary>
	public sealed class Set<T> : System.Collections.Generic.ICollection<T>
	{
		#region Class Variables
		/// <summary>
		/// Backing store. Add is the only public way to insert, and it checks Contains first, so
		/// the list holds no equal items twice.
		/// </summary>
		private List<T> setList;
		#endregion

		#region Constructors
		public Set()
		{
			setList = new List<T>();
		}

		/// <summary>
		/// Copies the other set's list, so adding to or removing from either set later does not
		/// affect the other. Reference-type items themselves are shared.
		/// </summary>
		public Set(Set<T> set)
		{
			setList = new List<T>(set.setList);
		}

		public Set(int capacity)
		{
			setList = new List<T>(capacity);
		}
		#endregion

		/// <summary>
		/// Costs a linear scan per call. Because ICollection&lt;T&gt;.Add returns void, a duplicate
		/// is reported by throwing SetItemAlreadyExistsException instead of returning false.
		/// </summary>
		public void Add(T item)
		{
			if (setList.Contains(item))
				throw new SetItemAlreadyExistsException(
					"Tried to add an item that already exists in the set.");
			else
				setList.Add(item);
		}

		public void Clear()
		{
			setList.Clear();
		}

		public bool Contains(T item)
		{
			return(setList.Contains(item));
		}

		public void CopyTo(T[] array)
		{
			setList.CopyTo(array);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			setList.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Returns false and changes nothing when the item is absent.
		/// </summary>
		public bool Remove(T item)
		{
			return(setList.Remove(item));
		}

		/// <summary>
		/// Creates a union between this sent and the set received
		/// </summary>
		/// <returns>Union result</returns>
		public Set<T> Union(Set<T> unionSet)
		{
			// Copies this set's items first, then appends those of unionSet that are not yet
			// present. For example, {1,2} with {2,3} gives {1,2,3}, in that order.
			Set<T> union = new Set<T>();
			union.setList.AddRange(setList);
			List<T> unionResults = unionSet.setList.FindAll(
				delegate(T item)
				{
					return(!union.Contains(item));
				});
			if (unionResults != null && unionResults.Count > 0)
			    union.setList.AddRange(unionResults);
			return(union);
		}

		/// <summary>
		/// Creates an intersection between this set and the set received
		/// </summary>
		/// <returns>Intersection result</returns>
		public Set<T> Intersect(Set<T> intersectionSet)
		{
			List<T> intersectionResults;
			Set<T> intersectionResultsSet = new Set<T>();

			// Which list has more items?
			if (setList.Count >= intersectionSet.setList.Count)
				intersectionResults = intersectionSet.setList.FindAll(
					delegate(T item) { return(setList.Contains(item)); });
			else
				intersectionResults = setList.FindAll(
					delegate(T item) { return(intersectionSet.setList.Contains(item)); });

			intersectionResultsSet.setList.AddRange(intersectionResults);
			return(intersectionResultsSet);
		}
		
		/// <summary>
		/// Creates a difference between this set and the set received
		/// </summary>
		/// <returns>Difference result</returns>
		public Set<T> Difference(Set<T> differenceSet)
		{
			Set<T> differenceResultSet;
			Set<T> intersectionSet;

			// The result holds the items that are in exactly one of the two sets: the union minus
			// the intersection. For example, {1,2} and {2,3} give a union of {1,2,3} and an
			// intersection of {2}, leaving {1,3}.
			differenceResultSet = 
				this.Union(differenceSet);
			intersectionSet = this.Intersect(differenceSet);
            for (int index = 0; index < intersectionSet.setList.Count; index++)
            {
                if (differenceResultSet.setList.Contains(intersectionSet.setList[index]))
                    differenceResultSet.setList.Remove(intersectionSet.setList[index]);
            }

			return(differenceResultSet);
		}

		/// <summary>
		/// A larger set cannot be a subset, so sizes are compared first. An empty set is a subset
		/// of any set, and equal sets return true.
		/// </summary>
		public bool IsSubsetOf(Set<T> subsetTest)
		{
			if(this.setList.Count > subsetTest.setList.Count)
				return(false);
			foreach(T item in this.setList)
				if(!subsetTest.setList.Contains(item))
					return(false);
			return(true);
		}

		/// <summary>
		/// Enumerates the backing list directly. Adding or removing items during a foreach makes
		/// the List enumerator throw InvalidOperationException.
		/// </summary>
		public System.Collections.Generic.IEnumerator<T> GetEnumerator()
		{
			return(((System.Collections.Generic.IEnumerable<T>)setList).GetEnumerator());
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
		    return((System.Collections.Generic.IEnumerable<T>)setList).GetEnumerator();
		}

		#region ICollection Implementation
		public int Count
		{
			get
			{
				return(setList.Count);
			}
		}

		public bool IsReadOnly
		{
			get { return(false); }
		}
		#endregion
	}	
}
