/*
 * Base for data transfer objects that wrap an entity and expose it through GetEntity. It also has
 * helpers that lazily create and cache wrappers for sub-entities. Create returns null for a null
 * entity. Otherwise it builds the object without running any constructor or field initializer and
 * sets only _entity.
 */
namespace MisaZo.Types;
using System;
using System.Runtime.Serialization;

[DataContract]
public abstract class DtoBase<TDto, TEntity>
  where TDto : DtoBase<TDto, TEntity>
  where TEntity : class
{
  protected TEntity _entity;

  public static TDto Create(TEntity entity)
  {
    if (entity != null)
    {
      TDto dto = (TDto)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TDto));
      dto._entity = entity;
      return dto;
    }
    else
      return null;
  }

  public DtoBase(TEntity entity) => _entity = entity;

  public TEntity GetEntity() => _entity;

  /// <summary>
  /// Builds the sub-wrapper on first read and stores it in the caller's field. A null sub-entity
  /// leaves the field null, so the next read calls getSubEntity again.
  /// </summary>
  protected TSubDto GetSub<TSubDto, TSubEntity>(ref TSubDto field, Func<TSubEntity> getSubEntity)
    where TSubDto : DtoBase<TSubDto, TSubEntity>
    where TSubEntity : class
  {
    if (field == null)
    {
      field = DtoBase<TSubDto, TSubEntity>.Create(getSubEntity());
    }
    return field;
  }

  protected void SetSub<TSubDto, TSubEntity>(ref TSubDto field, Action<TSubEntity> setSubEntity, TSubDto value)
    where TSubDto : DtoBase<TSubDto, TSubEntity>
    where TSubEntity : class
  {
    field = value;
    // Passes the wrapped entity, or null when value is null, to the owner's setter.
    setSubEntity(value?._entity);
  }
}
