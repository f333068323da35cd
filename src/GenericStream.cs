/*
 * Routes serialization calls to the Photon stream or the Unity BitStream it was built with, so
 * synchronized state can be written and read through one API. Each constructor sets exactly one of
 * the two private fields, so each Serialize call reaches exactly one backend.
 */
using UnityEngine;

public class GenericStream
{
    private BitStream _bStream;
    private PhotonStream _pStream;

    public GenericStream(BitStream stream)
    {
        _bStream = stream;
    }

    public GenericStream(PhotonStream stream)
    {
        _pStream = stream;
    }

    public bool IsWriting
    {
        get
        {
            // False when neither stream is set; IsReading behaves the same way.
            return (_pStream != null && _pStream.isWriting) || _bStream != null && _bStream.isWriting;
        }
    }

    public bool IsReading
    {
        get
        {
            return (_pStream != null && _pStream.isReading) || _bStream != null && _bStream.isReading;
        }
    }

    public void Serialize(ref Vector3 pos)
    {
        if (_pStream != null)
            _pStream.Serialize(ref pos);
        if (_bStream != null)
            _bStream.Serialize(ref pos);
    }
    public void Serialize(ref Vector2 pos)
    {
        if (_pStream != null)
            _pStream.Serialize(ref pos);
        // On a BitStream the vector goes as two floats, x then y, so the writer and the reader
        // must use this same order.
        if (_bStream != null)
        {
            _bStream.Serialize(ref pos.x);
            _bStream.Serialize(ref pos.y);
        }
    }

    public void Serialize(ref char c)
    {
        if (_pStream != null)
            _pStream.Serialize(ref c);
        if (_bStream != null)
            _bStream.Serialize(ref c);
    }
    public void Serialize(ref short s)
    {
        if (_pStream != null)
            _pStream.Serialize(ref s);
        if (_bStream != null)
            _bStream.Serialize(ref s);
    }

    public void Serialize(ref Quaternion quaternion)
    {
        if (_pStream != null)
            _pStream.Serialize(ref quaternion);
        if (_bStream != null)
            _bStream.Serialize(ref quaternion);
    }

    public void Serialize(ref bool b)
    {
        if (_pStream != null)
            _pStream.Serialize(ref b);
        if (_bStream != null)
            _bStream.Serialize(ref b);
    }
}
