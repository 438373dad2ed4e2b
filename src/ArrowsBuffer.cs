/*
 * Pools DirectionalArrow objects behind one static Instance. Awake claims the instance and, when
 * no template arrow is assigned, loads one from Resources and hides it. Start fills the pool with
 * inactive copies. getArrow takes arrows from the front of the pool, and retArrow deactivates them
 * and appends them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArrowsBuffer: MonoBehaviour
{

  [SerializeField] private string directArrowPath = "Prefabs/DirectionalArrow";
  [SerializeField] private DirectionalArrow directionalArrow;
  [SerializeField] private int initialBufferSize = 10;

  public static ArrowsBuffer Instance { get; private set; }
  private List<DirectionalArrow> buffer;

  public void Awake()
  {
    if (Instance != null && Instance != this)
    {
      // A second copy removes only this component and leaves its GameObject in place.
      Destroy(this);
      return;
    } else
    {
      Instance = this;
    }

    if (directionalArrow == null)
    {
      GameObject arrowGO = Instantiate(Resources.Load(directArrowPath) as GameObject);
      directionalArrow = arrowGO.GetComponent<DirectionalArrow>();
      directionalArrow.gameObject.SetActive(false);
    }

  }

  public void Start()
  {
    buffer = new List<DirectionalArrow>();
    for (int i = 0; i < initialBufferSize; i++)
    {
      DirectionalArrow createdArrow = Instantiate(directionalArrow);
      createdArrow.gameObject.SetActive(false);
      buffer.Add(createdArrow);
    }
  }

  /// <summary>
  /// Arrows come back inactive, so the caller must activate them. An empty pool makes a fresh clone
  /// rather than failing.
  /// </summary>
  public DirectionalArrow getArrow()
  {
    if (buffer.Count > 0)
    {
      DirectionalArrow output = buffer[0];
      buffer.RemoveAt(0);
      return output;
    }
    else
    {
      DirectionalArrow output = Instantiate(directionalArrow);
      output.gameObject.SetActive(false);
      return output;
    }
  }

  public void retArrow(DirectionalArrow returnedArrow)
  {
    returnedArrow.gameObject.SetActive(false);
    buffer.Add(returnedArrow);
  }
}
