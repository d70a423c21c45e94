using UnityEngine;

public class ToggleCommentAttribute : PropertyAttribute
{
	/// <summary>
	/// The comment.
	/// </summary>
	public readonly string Comment;
	
	/// <summary>
	/// Show comment in italic or not.
	/// </summary>
	public bool Italic;
	
	/// <summary>
	/// Show comment in bold or not.
	/// </summary>
	public bool Bold;
	
	/// <summary>
	/// The color of the comment.
	/// </summary>
	public Color Color = Color.black * 0.6f;
	
	public ToggleCommentAttribute(string comment)
	{
		Comment = comment;
		// A high order makes Unity process this after attributes on the same field that have lower
		// order values.
		order = 1000;
	}
}
