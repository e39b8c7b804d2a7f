define([
    "dojo/_base/declare",
    "epi-cms/asset/HierarchicalList"
], function (declare, HierarchicalList) {
    // The Obnetro assets pane: the CMS's hierarchical list of the repository named by the component's repositoryKey setting.
    return declare([HierarchicalList], {
        // The DAM's assets are not created from the CMS.
        showCreateContentArea: false
    });
});
