/*
 * Holds the description of one OLE DB parameter: its type, name, direction, size, scale, precision
 * and value. Each of the seven private fields has a matching get/set property that stores or
 * returns the value unchanged, with no validation. The class sits outside any namespace.
 */
using System;
using System.Data;
using System.Data.OleDb;

public class OleDbParamDescriptor
{
	private OleDbType dataType;
	private string name;
	private ParameterDirection direction;
	private int size;
	private byte scale;
	private byte precision;
	private Object value;

	public OleDbType ParamDataType 
	{
		get 
		{
			return dataType;
		}
		set
		{
			dataType = value;
		}
	}

	public string ParamName
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public ParameterDirection ParamDirection 
	{
		get 
		{
			return direction;
		}
		set
		{
			direction = value;
		}
	}

	public int ParamSize 
	{
		get 
		{
			return size;
		}
		set
		{
			size = value;
		}
	}

	public byte ParamScale 
	{
		get 
		{
			return scale;
		}
		set
		{
			scale = value;
		}
	}

	public byte ParamPrecision 
	{
		get 
		{
			return precision;
		}
		set
		{
			precision = value;
		}
	}

	public Object ParamValue 
	{
		get 
		{
			return this.value;
		}
		set
		{
			this.value = value;
		}
	}
}
