/*
 * Builds a new entity from an IdValue with only its Id set, without loading or copying any other
 * data.
 */
using TELLAVEL.Entities;

public static class _IdValue_Extensions {

    public static TEntity GetLeanValue<TId, TEntity>(this IdValue<TId, TEntity> This) where TId : struct where TEntity : IHasId<TId>, new() {
        var p = new TEntity();
        p.Id = This.Id;
        return p;
    }

}
