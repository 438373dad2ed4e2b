/*
 * Keeps a single persistent pool of reusable components, keyed by component type and name.
 * CreatePool registers each configured Item prefab under its itemName and the arrow prefab under a
 * fixed name. Get reuses a queued instance or instantiates the prefab, then activates it; Return
 * deactivates it and queues it again. Instances created by Get are also indexed by hash code, so
 * the single-argument Return can find their key without a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class ObjectPool : MonoBehaviour
{
    
    [Header("Items Prefabs")]
    [SerializeField] private Item[] itemPreFabs;
    [Header("Arrow Prefab")]
    [SerializeField] private DirectionalArrow directionalArrowPrefab;

    private Dictionary<(Type,string), Queue<Component>> _pool = new();
    private Dictionary<(Type,string), Component> _prefabMap = new();
    private Dictionary<string, (Type, string)> _hashMap = new();

    public static ObjectPool Instance { get; private set; }
    public void Awake()
    {
        // When a pool instance already exists, only this component is removed and the existing
        // instance is kept.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }


    /// <summary>
    /// Only the bookkeeping is cleared, so CreatePool or RegisterPrefab must run again before Get
    /// or Return can find any key.
    /// </summary>
    public void ClearPool()
    {
        _pool.Clear();
        _prefabMap.Clear();
        _hashMap.Clear();
    }

    public void CreatePool()
    {
        foreach (var itemPF in itemPreFabs)
        {
            RegisterPrefab(itemPF.itemName, itemPF);
        }
        
        RegisterPrefab("DirectionalArrow", directionalArrowPrefab);
    }

    public void RegisterPrefab<T>(string name, T prefab) where T : Component
    {
        var key = (typeof(T),name);
        // A repeated registration is ignored, so the first prefab for a given type and name is the
        // one kept.
        if (!_prefabMap.ContainsKey(key))
        {
            _prefabMap.Add(key, prefab);
            _pool.Add(key, new Queue<Component>());
        }
    }

    public T GetRandom<T>() where T : Component
    {
        var targetType = typeof(T);
        // Picks a random start index in the prefab map, then scans forward with wraparound to the
        // first entry whose type is exactly T.
        var index = UnityEngine.Random.Range(0, _prefabMap.Count);
        while (_prefabMap.ElementAt(index).Key.Item1 != targetType)
        {
            index = (index+1) % _prefabMap.Count;
        }
        return Get<T>(_prefabMap.ElementAt(index).Key.Item2);
    }
    

    public T Get<T>(string name, Action<T> onGet = null) where T : Component
    {
        var type = typeof(T);
        // The key uses typeof(T), so callers must use the type the prefab was registered with. An
        // Item from CreatePool is found with Get<Item>, not Get<Component>.
        var key = (type, name);

        if (!_pool.ContainsKey(key))
            throw new Exception("No prefab registered for type " + key);

        T obj;

        // If the queue contains objects, dequeue one. Otherwise, instantiate a new prefab
        if (_pool[key].Count > 0)
            obj = _pool[key].Dequeue() as T;
        else
        {
            obj = UnityEngine.Object.Instantiate(_prefabMap[key]) as T;
            // The hash lookup entry is keyed by the new instance's hash code and stores the key
            // it was made under.
            _hashMap.Add(obj.GetHashCode().ToString(), key);
        }

        // Enable the object
        obj.gameObject.SetActive(true);
        onGet?.Invoke(obj);
        return obj;
    }

    public void Return<T>(string name, T obj) where T : Component
    {
        var type = typeof(T);
        var key = (type, name);
        if (!_pool.ContainsKey(key))
            throw new Exception("No prefab registered for type " + key);

        // Disable the object, put it back into the queue
        obj.gameObject.SetActive(false);
        _pool[key].Enqueue(obj);
    }
    
    
    /// <summary>
    /// Objects that were not created by Get have no hash entry and are left untouched.
    /// </summary>
    public void Return<T>(T obj) where T : Component
    {
        if (_hashMap.TryGetValue(obj.GetHashCode().ToString(), out var key))
        {
            obj.gameObject.SetActive(false);
            _pool[key].Enqueue(obj);
        }
    }
}
