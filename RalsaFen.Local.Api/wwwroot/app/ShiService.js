// The Wi module's service: reads an app of the signed-in account from the web app (WiController.GetForm).
angular.module('wiApp').service('shiService', ['$http', function ($http) {
    this.getForm = function (tag) {
        return $http.get('/wi/getform/' + encodeURIComponent(tag));
    };
}]);
